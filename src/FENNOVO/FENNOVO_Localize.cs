namespace FENNOVO {
    using UnityEngine;
    using I2.Loc;

    /// <summary>
    /// Shows the localized text of key on the UILabel of its object, followed by postString. With
    /// no key set, the label's own text is the key. The text follows a language change the next
    /// time the object is enabled; ForceUpdate applies it at once.
    /// </summary>
    public class FENNOVO_Localize : MonoBehaviour {
        public string key;
        public string postString = string.Empty;

        UILabel label;
        int currentLang = -1;

        void Awake() {
            label = GetComponent<UILabel>();
            if (string.IsNullOrEmpty(key) && label != null)
                key = label.text;
        }

        void OnEnable() {
            if (currentLang != (int)FENNOVO_Localization.currentLang)
                ForceUpdate();
        }

        public void ForceUpdate() {
            if (label == null)
                Awake();
            if (label == null)
                return;
            currentLang = (int)FENNOVO_Localization.currentLang;
            label.text = ScriptLocalization.Get(key) + postString;
        }
    }
}
