namespace FENNOVO {
    using UnityEngine;

    /// <summary>
    /// The healing effect over a fighter: PlayAnim shows the object and plays its tweens from the
    /// start; it hides itself once they have finished. SetNull hides it at once.
    /// </summary>
    public class FENNOVO_HealAnimator : MonoBehaviour {
        float timeLeft;

        public void PlayAnim() {
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);
            timeLeft = 0;
            foreach (UITweener tw in GetComponentsInChildren<UITweener>(true)) {
                tw.ResetToBeginning();
                tw.PlayForward();
                timeLeft = Mathf.Max(timeLeft, tw.delay + tw.duration);
            }
        }

        public void SetNull() {
            timeLeft = 0;
            if (gameObject.activeSelf)
                gameObject.SetActive(false);
        }

        void Update() {
            if (timeLeft <= 0)
                return;
            timeLeft -= Time.deltaTime;
            if (timeLeft <= 0)
                SetNull();
        }
    }
}
