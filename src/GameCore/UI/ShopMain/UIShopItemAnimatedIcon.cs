/*
 * A short-lived icon copies a given sprite, flies to a target, grows and fades, then destroys
 * itself. Init picks either the simple icon or the mannequin icon shown inside its panel. It
 * copies the sprite and size, and mirrors the mannequin icon for one player gender. Play then
 * starts position, scale and alpha tweens together and schedules Delete for when they end.
 */
using GameCore.UI.Animations;
using UnityEngine;

namespace GameCore.UI.ShopMain
{
    public class UIShopItemAnimatedIcon : MonoBehaviour
    {
        [SerializeField] UI2DSprite iconSimple;
        [SerializeField] UI2DSprite iconManiken;
        [SerializeField] GameObject panelManiken;

        public void Init(UI2DSprite sprite, bool isManiken = false)
        {
            UI2DSprite myIcon;

            if (isManiken)
            {
                this.panelManiken.SetActive(true);
                // The simple icon is hidden only in the mannequin branch. The other branch leaves
                // its active state unchanged.
                this.iconSimple.gameObject.SetActive(false);

                myIcon = this.iconManiken;
            }
            else
            {
                this.panelManiken.SetActive(false);

                myIcon = this.iconSimple;
            }

            myIcon.sprite2D = sprite.sprite2D;
            myIcon.height = sprite.height;
            myIcon.width = sprite.width;
            // Mirrored horizontally only when the mannequin is used and the player's gender equals
            // Hero. Otherwise no flip.
            myIcon.flip = (isManiken && GameCore.Data.Player.gender == (int)player_gender.Hero) ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;
        }

        public void Play(Vector3 target)
        {
            // AddMissingComponent reuses a tween already on this object, so a second Play restarts
            // that tween instead of adding another.
            TweenPosition pos = NGUITools.AddMissingComponent<TweenPosition>(gameObject);

            pos.animationCurve = AnimationCurvesCollection.StandartWave;
            pos.from = this.transform.localPosition;
            pos.to = target;
            pos.delay = 0f;
            pos.duration = 0.8f;

            // Resetting and zeroing the factor makes each tween start from its from value.
            pos.ResetToBeginning();
            pos.tweenFactor = 0f;
            pos.PlayForward();

            TweenScale scale = NGUITools.AddMissingComponent<TweenScale>(gameObject);

            scale.animationCurve = AnimationCurvesCollection.DeepWave;
            scale.from = Vector3.one;
            // The scale goes from 1 to 2, following the DeepWave curve over 0.8 s.
            scale.to = Vector3.one * 2f;
            scale.delay = 0f;
            scale.duration = 0.8f;

            scale.ResetToBeginning();
            scale.tweenFactor = 0f;
            scale.PlayForward();

            TweenAlpha alpha = NGUITools.AddMissingComponent<TweenAlpha>(gameObject);

            alpha.animationCurve = AnimationCurvesCollection.StandartWave;
            alpha.from = 1f;
            alpha.to = 0f;
            // Alpha stays full for the first 0.4 s, then fades over the last 0.4 s. It ends with
            // the 0.8 s move and scale.
            alpha.delay = 0.4f;
            alpha.duration = 0.4f;

            alpha.ResetToBeginning();
            alpha.tweenFactor = 0f;
            alpha.PlayForward();

            // Delete is called by name after 0.8 s, matching the longest tween.
            Invoke("Delete", 0.8f);
        }

        void Delete()
        {
            Destroy(gameObject);
        }
    }

}
