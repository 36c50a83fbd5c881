/*
 * Plays ability overlays for a PVP exchange. AddAbility collects flags into one effectAnimation
 * record. InitAnimations then plays the matching overlays (the _enemy variants when isPlayer is
 * true), sets isMoreBlood and isBigDamage for other code to read, and marks the record shown so
 * the next AddAbility starts a new one. Overlays are looked up by string key in a table of actions
 * built in Awake. Animate runs one at once, while the overload with a float stores a single key
 * that Update fires after that many seconds.
 */
using UnityEngine;
using System.Collections.Generic;
using GameCore.Data;
using System;
using GameCore.UI.Animations;

namespace GameCore.UI.FightMain_PVP
{
	public class UIFightPVPEffects : MonoBehaviour
	{
		public enum whoKick {We_Enemy, Enemy_Us, Other_Enemy, Other_Us}
		public enum abilityType {Rage, Punch, Protect, Block}
		/// <summary>
		/// Record for the current exchange; CheckNewEffect replaces it once it has been shown.
		/// </summary>
		public effectAnimation effect;

		[NonSerialized]
		public bool isMoreBlood;
		[NonSerialized]
		public bool isBigDamage;

		private bool animationShowReady = true;
		private float waitTimer;
		private string currentKey;

		[SerializeField] private GameObject playerDefensePanel;
		[SerializeField] private GameObject enemyDefensePanel;
		[SerializeField] private GameObject enemyBlockPanel;
		[SerializeField] private GameObject playerBlockPanel;
		[SerializeField] private GameObject playerCritPanel;
		[SerializeField] private GameObject fireball;
		[SerializeField] private GameObject enemyPunch;

		/// <summary>
		/// Maps each key to an overlay action; filled once in Awake.
		/// </summary>
		private Dictionary<string, Action> effects = new Dictionary<string, Action>();
		private UITweener tweenerComponent;


		public class effectAnimation
		{
			public whoKick wKick;
			public bool isPunch, isRage, isBlock, isProtect;
			public int damage;
			public bool isShown;
		}

		/// <summary>
		/// A fresh record is made when none exists, when the current one has been shown, or when
		/// isForced is set; otherwise new flags add to the same record.
		/// </summary>
		private void CheckNewEffect(bool isForced)
		{
			if (effect == null || effect.isShown || isForced) effect = new effectAnimation();
		}

		/// <summary>
		/// Several abilities can be set on one record before it is shown.
		/// </summary>
		public void AddAbility(abilityType aType)
		{
			CheckNewEffect(false);
			switch (aType)
			{
				case abilityType.Punch:
					effect.isPunch = true;
					break;
				case abilityType.Rage:
					effect.isRage = true;
					break;
				case abilityType.Block:
					effect.isBlock = true;
					break;
				case abilityType.Protect:
					effect.isProtect = true;
					break;
			}
		}

		private List<effectAnimation> effectList = new List<effectAnimation>();

		/// <summary>
		/// Rage plays no overlay but sets both isMoreBlood and isBigDamage, while punch sets only
		/// isBigDamage. Both flags are cleared first, so they describe this call alone.
		/// </summary>
		public void InitAnimations(bool isPlayer)
		{
			CheckNewEffect(false);
			isMoreBlood = false;
			isBigDamage = false;
			if (isPlayer)
			{
				if (effect.isPunch)
				{
					Animate("punch_enemy");
					isBigDamage = true;
				}
				if (effect.isRage)
				{
					isMoreBlood = true;
					isBigDamage = true;
				}
				if (effect.isBlock) Animate("block_enemy");
				if (effect.isProtect) Animate("protect_enemy");

			}
			else
			{
				if (effect.isPunch)
				{
					Animate("punch");
					isBigDamage = true;
				}
				if (effect.isRage)
				{
					isMoreBlood = true;
					isBigDamage = true;
				}
				if (effect.isBlock) Animate("block");
				if (effect.isProtect) Animate("protect");
			}
			effect.isShown = true;
		}

		/// <summary>
		/// The forced reset drops any flags that were collected but not shown.
		/// </summary>
		void OnDisable()
		{
			CheckNewEffect(true);
		}

		/// <summary>
		/// Dictionary.Add throws on a repeated key, so each key is added once here. The key 'punch'
		/// reuses the panel routine with the crit panel, while 'punch_enemy' and 'fireball' have
		/// their own methods.
		/// </summary>
		void Awake()
		{
			effects.Add("protect", () => AnimatePrefabProtect(playerDefensePanel));
			effects.Add("protect_enemy", () => AnimatePrefabProtect(enemyDefensePanel));
			effects.Add("block", () => AnimatePrefabProtect(playerBlockPanel));
			effects.Add("block_enemy", () => AnimatePrefabProtect(enemyBlockPanel));
			effects.Add("punch", () => AnimatePrefabProtect(playerCritPanel));
			effects.Add("punch_enemy", AnimateEnemyPunch);
			effects.Add("fireball", AnimateFireball);
		}

		/// <summary>
		/// Hides the overlay panels so none stays visible from the last showing.
		/// </summary>
		void OnEnable()
		{
			playerDefensePanel.SetActive(false);
			enemyDefensePanel.SetActive(false);
			enemyBlockPanel.SetActive(false);
			playerBlockPanel.SetActive(false);
			playerCritPanel.SetActive(false);
		}

		/// <summary>
		/// Counts down by scaled frame time; when the timer reaches zero, the stored key plays once
		/// and is cleared.
		/// </summary>
		void Update()
		{
			if (waitTimer > 0)
			{
				waitTimer -= Time.deltaTime;
			}
			if (waitTimer > 0) return;

			if (currentKey != null)
			{
				Animate(currentKey);
				currentKey = null;
			}
		}

		/// <summary>
		/// Unknown keys are ignored.
		/// </summary>
		public void Animate(string key)
		{
			if (effects.ContainsKey(key))
			{
				effects[key]();
			}
		}

		/// <summary>
		/// Delayed form: the float is the wait in seconds. Only one key can be pending, so a second
		/// call before it fires replaces both key and timer; unknown keys are not stored.
		/// </summary>
		public void Animate(string key, float deltaTime)
		{
			if (effects.ContainsKey(key))
			{
				currentKey = key;
				waitTimer = deltaTime;
			}
		}

		/// <summary>
		/// Clones the template while it is active so the clone starts active, places the clone
		/// beside the template, then hides the template again.
		/// </summary>
		private void AnimatePrefab(GameObject prefab)
		{
			prefab.SetActive(true);
			GameObject go = GameObject.Instantiate(prefab) as GameObject;
			go.transform.parent = prefab.transform.parent;
			go.transform.localPosition = prefab.transform.localPosition;
			go.transform.localScale = Vector3.one;
			prefab.SetActive(false);
		}

		/// <summary>
		/// Shows the panel, then restarts its alpha and scale tweens and every tweener found under
		/// it.
		/// </summary>
		private void AnimatePrefabProtect(GameObject prefab)
		{
			tweenerComponent = null;
			GeneralPrefs.SetObjActive(prefab);
			tweenerComponent = prefab.GetComponent<TweenAlpha>();
			if (tweenerComponent != null) GeneralPrefs.PlayTweenAnimationFromStart(tweenerComponent);

			tweenerComponent = prefab.GetComponent<TweenScale>();
			if (tweenerComponent != null) GeneralPrefs.PlayTweenAnimationFromStart(tweenerComponent);
			
			if (prefab.transform.childCount > 0)
			{
				UITweener[] tw = prefab.transform.GetComponentsInChildren<UITweener>();
				if (tw.Length > 0)
				{
					for (int i = 0; i < tw.Length; i++)
					{
						GeneralPrefs.PlayTweenAnimationFromStart(tw[i]);
					}
				}
			}
		}

		/// <summary>
		/// Clones the fireball template at 0.7 scale and sends it from the template's position to a
		/// random point: x is -700 or 700 with equal odds, and y lies between 700 and 1500.
		/// </summary>
		private void AnimateFireball()
		{
			GameObject go = GameObject.Instantiate(fireball) as GameObject;
			go.SetActive(true);
			go.transform.parent = fireball.transform.parent;
			go.transform.localScale = Vector3.one * 0.7f;
			Vector3 finishPos = new Vector3(UnityEngine.Random.value < 0.5f?-700: 700, UnityEngine.Random.Range(700f, 1500f), 0);
			Vector3 startPos = new Vector3(fireball.transform.localPosition.x, fireball.transform.localPosition.y, 0);
			go.GetComponent<GameCore.UI.Animations.FireBall>().Init(finishPos, startPos, 0.5f);
			go.GetComponent<GameCore.UI.Animations.FireBall>().Play();
		}

		/// <summary>
		/// Restarts the position and scale tweens on the punch object and the position tween on its
		/// first child; the object needs at least one child, or GetChild(0) throws.
		/// </summary>
		private void AnimateEnemyPunch()
		{
			GeneralPrefs.SetObjActive(enemyPunch);
			tweenerComponent = enemyPunch.GetComponent<TweenPosition>();
			if (tweenerComponent != null) GeneralPrefs.PlayTweenAnimationFromStart(tweenerComponent);

			tweenerComponent = enemyPunch.GetComponent<TweenScale>();
			if (tweenerComponent != null) GeneralPrefs.PlayTweenAnimationFromStart(tweenerComponent);

			tweenerComponent = enemyPunch.transform.GetChild(0).GetComponent<TweenPosition>();
			if (tweenerComponent != null) GeneralPrefs.PlayTweenAnimationFromStart(tweenerComponent);

		}
	}
}
