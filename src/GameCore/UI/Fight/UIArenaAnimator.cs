/*
 * Drives the arena target's animations: an entry sequence (an optional podium slide, then the
 * target's position, scale and alpha tweens) and an attack sequence that shows damage numbers and
 * blood, shakes the mannequin, sends HP changes to UIArena2.inst and, when the fight ends, shows
 * the win or lose panel, reverses the target tweens and moves on to the next target or the reward.
 * Both coroutines share the isAnimationInPlay flag and poll it every 0.1 s, so a new sequence
 * waits until the running one releases it. The entry sequence also waits for mClass.is_updated, so
 * mClass must be assigned before PrepareTarget is called.
 */
namespace GameCore.UI.Fight {
    using System;
    using System.Collections;
    using UnityEngine;
    using I2.Loc;
    using GameCore.Data;
    using GameCore.Common;

    /// <summary>
    /// Обеспечивает весь спектр анимаций первого таргета на арене (выезд, чсчезновение, удар).
    /// </summary>
    public class UIArenaAnimator : MonoBehaviour {

        /// <summary>
        /// Gradient colours for the damage label, used only when Splash is called with isBigHp set
        /// (a critical hit).
        /// </summary>
        public Color HP_BigGradTop;
        public Color HP_BigGradBottom;

        [Header("ССЫЛКИ НА ПРЕФАБЫ", order = 1)]
        public GameObject prefabPlayerBlock;
        public GameObject prefabPlayerProtect;
        public GameObject prefHp;
        public GameObject prefBlood;
        public GameObject prefBloodBig;
        public GameObject prefFinWin;
        public GameObject prefFinLose;

        [Header("ССЫЛКИ НА ОБЪЕКТЫ НА СЦЕНЕ", order = 1)]
        public GameObject targetPunch;

        public TweenPosition podiumTP;
        public TweenPosition targetTP;
        public TweenScale targetTS;
        public TweenAlpha targetTA;
        public Transform trPodium;
        public Transform trTargetAnchor;
        public GameObject objOverlayFgPodium;

        [NonSerialized]
        public TestUnloadTextures.ManikenClass mClass = null;
        bool isPodiumValue = false;

        /// <summary>
        /// Переносит якорь таргета на подиум или обратно и показывает оверлей подиума.
        /// </summary>
        public bool isPodium {
            // Reparents the target anchor under trPodium while true, so the target moves with
            // podiumTP; when false it goes to trPodium's grandparent and stops following the
            // podium.
            set {
                isPodiumValue = value;

                if (isPodiumValue) {
                    trTargetAnchor.parent = trPodium;
                } else {
                    trTargetAnchor.parent = trPodium.parent.parent;
                }

                GeneralPrefs.SetObjActive(objOverlayFgPodium, isPodiumValue);
            }

            get {
                return isPodiumValue;
            }
        }

        /// <summary>
        /// Captured on the first shake and restored on later ones, so a shake that starts while an
        /// earlier one is unfinished begins from the resting position and offsets do not pile up.
        /// </summary>
        Vector3 Start_pos;
        bool is_start_pos_init=false;

        void ShakeEnemyKick() {
            TweenPosition TP = NGUITools.AddMissingComponent<TweenPosition>(UIArena2.inst.ManikenMaster.transform.parent.gameObject);

            float div_pos = 30f;
            bool is_reverse = false;
            if(!is_start_pos_init) {
                is_start_pos_init = true;
                Start_pos = TP.transform.localPosition;
            }
            else {
                TP.transform.localPosition = Start_pos;
            }

            TP.from = Start_pos;
            TP.to = TP.from + Vector3.right * div_pos;
            TP.duration = 0.1f;
            TP.onFinished.Clear();
            EventDelegate.Add(TP.onFinished, () => {
                // Each finished leg scales the amplitude by -0.85 and alternates between playing
                // back to 'from' and starting a new forward leg. Starting at 30 it goes -25.5,
                // 21.7 and so on; after 31 callbacks it falls below 0.2 and the tween is disabled.
                div_pos *= -0.85f;

                if (is_reverse) {
                    TP.to = TP.from + Vector3.right * div_pos;
                    TP.ResetToBeginning();
                    TP.value = TP.from;
                    TP.tweenFactor = 0;
                    TP.PlayForward();
                }
                else {
                    TP.PlayReverse();
                }

                is_reverse = !(is_reverse);

                if (Mathf.Abs(div_pos)<0.2f) {
                    TP.enabled = false;
                }

            });
            TP.PlayForward();

        }

        /// <summary>
        /// Подготавливаем таргет к появлению.
        /// </summary>
        public void PrepareTarget(bool isTargetPodium) {
            // The same flag resets the two groups in opposite senses: target alpha and scale get
            // !isTargetPodium, the podium tween gets isTargetPodium, while target position is
            // always reset with true.
            isPodium = isTargetPodium;
            PrepareTargetTweens(!isTargetPodium);
            GeneralPrefs.SetTweensToNull(isTargetPodium, podiumTP);
            GeneralPrefs.SetObjActive(gameObject);

            // If another sequence holds isAnimationInPlay, this coroutine waits until it is
            // released.
            StartCoroutine(StartAnimation());
        }


        /// <summary>
        /// Анимация удара противника.
        /// </summary>
        public void AttackAnimation(UIArena2.DataLog log, int finStat, int fightId, Vector3 slicePos) {
            StartCoroutine(AttackAnimationCorutine(log, finStat, fightId, slicePos));
        }

        /// <summary>
        /// Подготовка твинов к анимации (обнуление).
        /// </summary>
        void PrepareTargetTweens(bool isToStart) {
            GeneralPrefs.SetTweensToNull(isToStart, targetTA, targetTS);
            GeneralPrefs.SetTweensToNull(true, targetTP);
        }

        /// <summary>
        /// Играем твины. Если скейл уже в конечном состоянии, то альфой и скейлом не играем.
        /// </summary>
        void PlayTargetTweens() {
            if (targetTS.value == targetTS.to) {
                GeneralPrefs.PlayTweenAnimations(targetTP);
            } else {
                GeneralPrefs.PlayTweenAnimations(targetTP, targetTA, targetTS);
            }
        }

        /// <summary>
        /// Играем твины в обратную сторону.
        /// </summary>
        void PlayTargetTweensReverse()
        {
				GeneralPrefs.PlayTweenAnimationsReverse(targetTP, targetTA, targetTS);
        }

        /// <summary>
        /// Показывает количество урона и создаёт брызги крови.
        /// </summary>
        void Splash(int damage, GameObject objParent, Vector3 pos, bool isBigHp, bool isBigSplash) {
            // Jitters the start point by up to ±25 on each axis. The label then rises from there
            // to pos + 220 up and destroys itself when its tween ends.
            Vector3 randomOffset = Vector3.right * ( UnityEngine.Random.value - 0.5f) * 50 + Vector3.up * ((UnityEngine.Random.value) - 0.5f) * 50 ;
			GameObject objHp = NGUITools.AddChild(objParent, prefHp);
            TweenPosition tp = objHp.GetComponent<TweenPosition>();
            tp.from = pos + randomOffset;
            tp.to = pos + Vector3.up * 220;
            EventDelegate.Add(
                tp.onFinished,
                () => {
                    GameObject.Destroy(tp.gameObject);
                });

            objHp.GetComponent<UILabel>().text = damage.ToString();

            if (isBigHp) {
                objHp.GetComponent<UILabel>().gradientTop = HP_BigGradTop;
                objHp.GetComponent<UILabel>().gradientBottom = HP_BigGradBottom;
                objHp.GetComponent<UILabel>().text += " " + ScriptLocalization.Get("arena.criticalHit");
            }

			GeneralPrefs.SetObjActive(objHp);
			GeneralPrefs.PlayTweenAnimations(tp);
			
			GameObject objSplash = null;
            if (isBigSplash) {
				objSplash = NGUITools.AddChild(objParent, prefBloodBig);
				}
			else {
				objSplash = NGUITools.AddChild(objParent, prefBlood);
				}
			// The blood appears at the same jittered point where the label starts.
			objSplash.transform.localPosition = tp.from ;
			GeneralPrefs.SetObjActive(objSplash);
		}

        /// <summary>
        /// Вызывает удар по маникену на арене (анимация удара "руки" по маникену).
        /// </summary>
        void PunchEnemyKick() {
            // The shared tweenerComponent field is reused as scratch. Each of the three tweens
            // (root position, root scale, first child's position) is restarted only if it exists;
            // GetChild(0) needs targetPunch to have a child.
            tweenerComponent = targetPunch.GetComponent<TweenPosition>();
            if (tweenerComponent != null) {
                GeneralPrefs.PlayTweenAnimationFromStart(tweenerComponent, true);
            }

            tweenerComponent = targetPunch.GetComponent<TweenScale>();
            if (tweenerComponent != null) {
                GeneralPrefs.PlayTweenAnimationFromStart(tweenerComponent, true);
            }

            tweenerComponent = targetPunch.transform.GetChild(0).GetComponent<TweenPosition>();
            if (tweenerComponent != null) {
                GeneralPrefs.PlayTweenAnimationFromStart(tweenerComponent, true);
            }
		}

        private UITweener tweenerComponent;
        /// <summary>
        /// Lock shared by both coroutines. It is set during entry and during fight-ending attacks.
        /// </summary>
        private bool isAnimationInPlay = false;

        void OnDisable()
        {
            // A disabled object stops its coroutines, so the lock is cleared here; otherwise it
            // would stay set and block every later sequence.
            isAnimationInPlay = false;
            GeneralPrefs.SetTweensToNull(true, targetTP, targetTA, targetTS);
			GeneralPrefs.SetTweensToNull(false, podiumTP);
        }

        IEnumerator StartAnimation() {

            while( isAnimationInPlay ) {
				yield return new WaitForSeconds(0.1f);
            }

            isAnimationInPlay = true;

            while (!mClass.is_updated) {
                yield return new WaitForSeconds(0.1f);
            }

            if (isPodium)
            {
                GeneralPrefs.PlayTweenAnimations(podiumTP);

                // Waits for the podium slide plus a 0.05 s margin, then detaches the target from
                // the podium.
                yield return new WaitForSeconds(podiumTP.duration + 0.05f);

                isPodium = false;
            }

            PlayTargetTweens();

            yield return new WaitForSeconds(targetTP.duration);

            // Attacks are allowed only after the entry movement has had time to finish.
            UIArena2.inst.isCanAttack = true;
			isAnimationInPlay = false;
        }

        IEnumerator AttackAnimationCorutine(UIArena2.DataLog log, int finStat, int fightId, Vector3 slicePos) {
            bool isBigDamage = false;
            bool isMoreBlood = false;

            while (isAnimationInPlay) {
                yield return new WaitForSeconds(0.1f);
            }

            // Only a fight-ending hit (finStat nonzero) takes the lock. Ordinary hits still wait
            // at the loop above but do not block one another.
            if (finStat!=0)
            isAnimationInPlay = true;

            if (!UIArena2.inst.HasElements(fightId)) {
                isAnimationInPlay = false;
                yield break;
            }
            //so that if the player selects a fight and while animating.. he backs off and enters again... the animation will not interrupt.

			if (log.abilityToTarget!=null)
			   {	
					// "rage" gives the large label and the large blood; "punch" gives the large
					// label plus the punch animation.
					if ("rage" == log.abilityToTarget) { isBigDamage = true; isMoreBlood = true; }
				    else
					if ("punch" == log.abilityToTarget) { isBigDamage = true; PunchEnemyKick(); }	
			   }

			// show the splat of BLOOD at the object
			AudioManager.PlaySound(AudioManager.SoundList.BattlePvpAttackEnemy);

            Transform parentTr = UIArena2.inst.ManikenMaster.transform.parent;
			Transform parentTrCompensator = parentTr;
            Vector3 vectorCompensator = Vector3.zero;

			// Sums localPositions from the mannequin's parent up to this object to move slicePos
			// into parentTr's local space. Only translation is removed; scale and rotation are
			// ignored. Example: offsets (10,0) and (5,20) give (15,20), so a slicePos of (100,50)
			// becomes (85,30). parentTr must lie under this object's transform.
			while (parentTrCompensator != gameObject.transform) {
				vectorCompensator += parentTrCompensator.localPosition;
				parentTrCompensator = parentTrCompensator.parent;
			}
		
			Splash (log.damageToTarget, parentTr.gameObject, 
				Vector3.right * (slicePos.x - vectorCompensator.x) + Vector3.up * (slicePos.y - vectorCompensator.y), 
				isBigDamage, isMoreBlood);
			// Cleared here, so the player's splash below always uses the normal label and small
			// blood.
			isBigDamage = false; isMoreBlood = false;

			// shake the image of an enemy 
			ShakeEnemyKick ();
            UIArena2.inst.HpChange(true, log.damageToTarget, false);

            // finStat 1 is a win and skips the enemy's counterattack; -1 is a loss shown after the
            // counterattack; 0 means the fight continues.
            if (finStat==1)
            {
                yield return new WaitForSeconds(0.1f);
                AudioManager.PlaySound(AudioManager.SoundList.BattleWinSimple);
                UIArena2.inst.effectWin.Play();

                GameObject fin = NGUITools.AddChild(UIArena2.inst.effectWin.transform.parent.gameObject, UIArena2.inst.prefabWin);
                fin.transform.Find("fight_condition").GetComponent<UILabel>().text = ScriptLocalization.battle_win.ToUpper();
                GeneralPrefs.SetObjActive(fin);
            } else
            {
                yield return new WaitForSeconds(0.5f);

                // The fight may have been left during the wait. The lock is released only if this
                // coroutine took it.
                if (!UIArena2.inst.HasElements(fightId))
                {
                    if (finStat != 0) isAnimationInPlay = false;
                    yield break;
                }

                // Plays the mannequin group's lunge toward the player.
                GeneralPrefs.PlayTweenAnimations(
                    UIArena2.inst.ManikenMaster.transform.parent.parent.GetComponent<TweenPosition>(),
                    UIArena2.inst.ManikenMaster.transform.parent.parent.GetComponent<TweenScale>()
                );

                yield return new WaitForSeconds(0.1f);
                if (!UIArena2.inst.HasElements(fightId))
                {
                    if (finStat != 0) isAnimationInPlay = false;
                    yield break;
                }

                if (log.abilityToPlayer != null)
                {
                    if ("block" == log.abilityToPlayer) {
                        AnimateTweenerPrefab(prefabPlayerBlock);
                    } else if ("protect" == log.abilityToPlayer) {
                        AnimateTweenerPrefab(prefabPlayerProtect);
                    }
                }

                //show enemy hit
                AudioManager.PlaySound(AudioManager.SoundList.BattlePvpAttackPlayer);
                // The player's damage is shown at a fixed point (-265, 65) under the avatar
                // anchor's grandparent.
                Splash(log.damageToPlayer,
                    UIArena2.inst.objPlayerAvatarAnchor.transform.parent.parent.gameObject,
                    Vector3.right * -265 + Vector3.up * 65,
                                isBigDamage, isMoreBlood);

                UIArena2.inst.HpChange(false, log.damageToPlayer, false);

                if (finStat==-1)
                {
                    yield return new WaitForSeconds(0.1f);

                    AudioManager.PlaySound(AudioManager.SoundList.BattleLose);
                    UIArena2.inst.effectLose.Play();
                    GameObject fin = NGUITools.AddChild(UIArena2.inst.effectWin.transform.parent.gameObject, UIArena2.inst.prefabLose);
                    fin.transform.Find("fight_condition").GetComponent<UILabel>().text = ScriptLocalization.battle_lose.ToUpper();
                    GeneralPrefs.SetObjActive(fin);
                }
            }

            // At fight end: loot, then reverse the target tweens and wait for them. If NextTarget
            // returns true the reward is shown; otherwise a new entry is started before the lock
            // is released, so its coroutine proceeds on its next 0.1 s poll.
            if (finStat !=0 )
            {
                UIArena2.inst.AnimateLoot();
                yield return new WaitForSeconds(0.1f);

                PlayTargetTweensReverse();
                yield return new WaitForSeconds(targetTP.duration);

                if (UIArena2.inst.NextTarget(true))
                {
                    UIArena2.inst.ShowReward();
                } else
                {
                    PrepareTarget(false);
					isAnimationInPlay = false;
                }
            }

        }

        void AnimateTweenerPrefab( GameObject prefab) {
            AnimateTweenerPrefab(prefab, true);
        }

        /// <summary>
        /// Activates the prefab and restarts its alpha and scale tweens. With withChilds, every
        /// active UITweener found by GetComponentsInChildren is also restarted, and that search
        /// includes the root itself.
        /// </summary>
        void AnimateTweenerPrefab( GameObject prefab, bool withChilds) {
			GeneralPrefs.SetObjActive(prefab,true);

            tweenerComponent = prefab.GetComponent<TweenAlpha>();
			if (tweenerComponent != null) {
                GeneralPrefs.PlayTweenAnimationFromStart(tweenerComponent, true);
			}
			
			tweenerComponent = prefab.GetComponent<TweenScale>();
			if (tweenerComponent != null) {
                GeneralPrefs.PlayTweenAnimationFromStart(tweenerComponent, true);
			}

			if (withChilds)
			if (prefab.transform.childCount > 0) {
				UITweener[] btn_tweens_list = prefab.transform.GetComponentsInChildren<UITweener>();
				if (btn_tweens_list.Length>0) { 
					for (int i = 0; i < btn_tweens_list.Length; i++) {
                        GeneralPrefs.PlayTweenAnimationFromStart(btn_tweens_list[i], true);																			
					}
				}
			}

		}

    }

}
