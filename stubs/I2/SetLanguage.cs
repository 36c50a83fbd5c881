// Stand-in for I2 Localization's I2.Loc.SetLanguage component (the I2 asset is not shipped with the
// project): it holds a language name and makes it LocalizationManager's current language.
using UnityEngine;

namespace I2.Loc
{
    public class SetLanguage : MonoBehaviour
    {
        public string _Language;

        public void ApplyLanguage()
        {
            LocalizationManager.CurrentLanguage = _Language;
        }
    }
}
