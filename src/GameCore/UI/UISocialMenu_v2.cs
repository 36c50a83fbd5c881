/*
 * Builds the social-network panel as a vertical stack of bricks chosen by a SocialActivity value.
 * Set stores the mode and calls SetTable, which first hides every child of panelAnchor through
 * ResetScene and zeroes a layout cursor, then calls Init helpers in order. Each helper activates a
 * brick, places it at the cursor and moves the cursor down by the brick's height, and SetTable
 * finally sizes panelMain from the cursor. Buttons come from clones pooled in string-keyed
 * dictionaries, so repeated rebuilds reuse children instead of adding more. Friend rows inside the
 * list brick use a second cursor and are driven by callers through PrepareList and then
 * InitFriend.
 */
using UnityEngine;
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.Tools;
using GameCore.UI.Social;
using GameCore.UI.Common;
using MiniJSON;
namespace GameCore.UI
{
	public class UISocialMenu_v2 : MonoBehaviour, UIRootNode
	{
		/// <summary>
		/// Cached instance behind the inst property; it is filled on first access rather than in
		/// Awake.
		/// </summary>
		private static UISocialMenu_v2 instValue;
		/// <summary>
		/// Mode that SetTable switches on; it is only changed through Set.
		/// </summary>
		private SocialActivity socialActivityValue;
		public GameObject panelMain;
		public GameObject panelAnchor;
		public GameObject brickDescription;
		public GameObject prefabBrickSocial;
		public GameObject brickListOfObjects;
		public GameObject prefabLongButton;
		public GameObject brickSocialLoggedIn;
		public GameObject brickSimpleLabel;
		public GameObject brickComparison;
		public GameObject prefabStoneButton;
		public GameObject btnBack;
		public GameObject prefabFriend;
		public Sprite sprPixel;
		public Shader shaderNormal;
		public Shader shaderGray;
		/// <summary>
		/// Character shown on the server side of the comparison view; SetTable replaces a null
		/// value with an empty placeholder.
		/// </summary>
		public OtherCharacter otherChar;
		/// <summary>
		/// Vertical layout cursor in panelAnchor-local units, growing downward. Bricks are placed
		/// at Vector3.down times this value, so larger values sit lower. ResetScene sets it to
		/// zero, and the final value drives the height of panelMain.
		/// </summary>
		private float currentBrickPosition;
		/// <summary>
		/// Separate cursor for friend rows inside brickListOfObjects. PrepareList resets it, and
		/// each InitFriend call advances it by 70.
		/// </summary>
		private float currentFriendPosition;
		/// <summary>
		/// Pools of instantiated bricks keyed by a caller-chosen string. An entry is created once
		/// as a child of panelAnchor and reused on later rebuilds. A key therefore maps to one
		/// object, so two bricks shown at the same time need different keys.
		/// </summary>
		private Dictionary<string, GameObject> dictSocials = new Dictionary<string, GameObject>();
		private Dictionary<string, GameObject> dictLongButtons = new Dictionary<string, GameObject>();
		private Dictionary<string, GameObject> dictStoneButtons = new Dictionary<string, GameObject>();
		/// <summary>
		/// Pool of friend rows. A row counts as free when it is inactive, and PrepareList makes
		/// every row free.
		/// </summary>
		private List<GameObject> listOfFriends = new List<GameObject>();
		public UISocialMenu_v2()
		{
		}
		/// <summary>
		/// Looks up the component through the current scene state on first use and caches it. If
		/// the lookup yields null, the cached value stays null and the lookup is repeated on the
		/// next access.
		/// </summary>
		public static UISocialMenu_v2 inst
		{
			get
			{
				if (instValue == null)
				{
					instValue = ActionManager.Instance.State.GetSceneComponent<UISocialMenu_v2>();
				}
				return instValue;
			}
		}
		/// <summary>
		/// VK, OK and FaceB call GetComponent on every access. The matching network components must
		/// sit on this same GameObject, or SetTable's use of them throws and ends in its catch
		/// block.
		/// </summary>
		public UISocialMenu_VKontakte VK
		{
			get
			{
				return this.gameObject.GetComponent<UISocialMenu_VKontakte>();
			}
		}
		public UISocialMenu_Odnoklassniki OK
		{
			get
			{
				return this.gameObject.GetComponent<UISocialMenu_Odnoklassniki>();
			}
		}
		public UISocialMenu_Facebook FaceB
		{
			get
			{
				return this.gameObject.GetComponent<UISocialMenu_Facebook>();
			}
		}
		/// <summary>
		/// Public entry point for switching the view: it stores the mode and rebuilds the whole
		/// panel at once.
		/// </summary>
		public void Set(SocialActivity newActivity)
		{
			this.socialActivityValue = newActivity;
			this.SetTable();
		}
		/// <summary>
		/// Rebuilds the panel from scratch for the current mode. The order of Init calls and cursor
		/// increments is the layout: each increment adds a gap before the next brick. Any exception
		/// is caught and written to the screen log. In that case panelMain keeps its previous
		/// height, and the bricks placed before the failure stay visible.
		/// </summary>
		public void SetTable()
		{
			try
			{
				this.ResetScene();
				Log.Write("SetTable = " + this.socialActivityValue.ToString());
				if (this.socialActivityValue == SocialActivity.None)
				{
					// Unlinked mode: a token longer than one character counts as a linked account.
					// The networks are checked in a fixed order (VK, then OK, then Facebook), and
					// only the first match is shown as a single brick.
					this.currentBrickPosition += 12f;
					if (GameCore.Data.Player.social_VkontakteToken.Length > 1)
					{
						this.InitDescription(string.Format(I2.Loc.ScriptLocalization.Get("Ваш персонаж привязан к аккаунту 0"), I2.Loc.ScriptLocalization.Get("ВКонтакте")));
						this.currentBrickPosition += 5f;
						this.InitSocialPrefab(UISocialMenu_VKontakte.title, this.VK.IcoButton, UISocialMenu_VKontakte.title, UISocialMenu_VKontakte.icoSize, UISocialMenu_VKontakte.icoPos, new System.Action(this.VK.OnLogIn));
					}
					else if (GameCore.Data.Player.social_OdnoklassnikiToken.Length > 1)
					{
						this.InitDescription(string.Format(I2.Loc.ScriptLocalization.Get("Ваш персонаж привязан к аккаунту 0"), I2.Loc.ScriptLocalization.Get("Одноклассники")));
						this.currentBrickPosition += 5f;
						// The OK brick gets checkActiveStat as isActive, so when that flag is
						// false the brick is drawn with the gray shader and its callback is
						// cleared.
						this.InitSocialPrefab(UISocialMenu_Odnoklassniki.title, this.OK.IcoButton, UISocialMenu_Odnoklassniki.title, UISocialMenu_Odnoklassniki.icoSize, UISocialMenu_Odnoklassniki.icoPos, new System.Action(this.OK.OnLogIn), UISocialMenu_Odnoklassniki.checkActiveStat);
					}
					else if (GameCore.Data.Player.social_FacebookToken.Length > 1)
					{
						this.InitDescription(string.Format(I2.Loc.ScriptLocalization.Get("Ваш персонаж привязан к аккаунту 0"), I2.Loc.ScriptLocalization.Get("Facebook")));
						currentBrickPosition += 5f;
						InitSocialPrefab("Facebook", FaceB.IcoButton, "Facebook", UISocialMenu_Facebook.icoSize, UISocialMenu_Facebook.icoPos, new System.Action(FaceB.OnLogIn));
					}
					else
					{
						this.InitDescription(I2.Loc.ScriptLocalization.Get("Привяжите свой профиль из социальной сети, чтобы иметь возможность играть с разных устройств"));
						currentBrickPosition += 5f;
						// With no linked account, VK is offered only in the Russian region, and OK
						// only when it is also active. The Facebook brick is always added.
						if (I2.Loc.FENNOVO_Localization.isRussianRegion)
						{
							this.InitSocialPrefab(UISocialMenu_VKontakte.title, VK.IcoButton, UISocialMenu_VKontakte.title, UISocialMenu_VKontakte.icoSize, UISocialMenu_VKontakte.icoPos, new System.Action(VK.OnLogIn));
						}
						if (I2.Loc.FENNOVO_Localization.isRussianRegion && UISocialMenu_Odnoklassniki.checkActiveStat)
						{
							this.InitSocialPrefab(UISocialMenu_Odnoklassniki.title, this.OK.IcoButton, UISocialMenu_Odnoklassniki.title, UISocialMenu_Odnoklassniki.icoSize, UISocialMenu_Odnoklassniki.icoPos, new System.Action(this.OK.OnLogIn), UISocialMenu_Odnoklassniki.checkActiveStat);
						}
						this.InitSocialPrefab("Facebook", FaceB.IcoButton, "Facebook", UISocialMenu_Facebook.icoSize, UISocialMenu_Facebook.icoPos, new System.Action(FaceB.OnLogIn));
					}
					this.currentBrickPosition += 5f;
				}
				else if (this.socialActivityValue == SocialActivity.Comparison)
				{
					// When no other character has been set, an empty placeholder with VK as its
					// network is used, so the comparison renders with blank name and avatar fields
					// instead of failing on null.
					if (this.otherChar == null)
					{
						this.otherChar = new OtherCharacter();
						this.otherChar.charAva = string.Empty;
						this.otherChar.charName = string.Empty;
						this.otherChar.social = SocialMenuRequest.SocialType.VK;
					}
					this.currentBrickPosition += 15f;
					if (this.otherChar.social == SocialMenuRequest.SocialType.VK)
					{
						this.InitComparison(UISocialMenu_VKontakte.title);
						// Load and Rewrite use fixed pool keys shared by all three networks, so
						// switching networks reuses the same two stone buttons with new texts and
						// callbacks.
						this.InitStoneButtonPrefab("Load", string.Format(I2.Loc.ScriptLocalization.Get("social.load"), this.otherChar.charName), string.Format(I2.Loc.ScriptLocalization.Get("social.loadDescr"), this.otherChar.charName), FENNOVO_ExtraButton.ButtonType.Main, new System.Action(this.VK.OnLoadChar));
						this.InitStoneButtonPrefab("Rewrite", string.Format(I2.Loc.ScriptLocalization.Get("social.bind"), GameCore.Data.Player.player_name), string.Format(I2.Loc.ScriptLocalization.Get("social.bindDescr"), GameCore.Data.Player.player_name), FENNOVO_ExtraButton.ButtonType.Main, new System.Action(this.VK.OnRewrite));
					}
					else if (this.otherChar.social == SocialMenuRequest.SocialType.OK)
					{
						this.InitComparison(UISocialMenu_Odnoklassniki.title);
						this.InitStoneButtonPrefab("Load", string.Format(I2.Loc.ScriptLocalization.Get("social.load"), this.otherChar.charName), string.Format(I2.Loc.ScriptLocalization.Get("social.loadDescr"), this.otherChar.charName), FENNOVO_ExtraButton.ButtonType.Main, new System.Action(this.OK.OnLoadChar));
						this.InitStoneButtonPrefab("Rewrite", string.Format(I2.Loc.ScriptLocalization.Get("social.bind"), GameCore.Data.Player.player_name), string.Format(I2.Loc.ScriptLocalization.Get("social.bindDescr"), GameCore.Data.Player.player_name), FENNOVO_ExtraButton.ButtonType.Main, new System.Action(this.OK.OnRewrite));
					}
					else if (this.otherChar.social == SocialMenuRequest.SocialType.FB)
					{
						this.InitComparison("Facebook");
						this.InitStoneButtonPrefab("Load", string.Format(I2.Loc.ScriptLocalization.Get("social.load"), this.otherChar.charName), string.Format(I2.Loc.ScriptLocalization.Get("social.loadDescr"), this.otherChar.charName), FENNOVO_ExtraButton.ButtonType.Main, new System.Action(this.FaceB.OnLoadChar));
						this.InitStoneButtonPrefab("Rewrite", string.Format(I2.Loc.ScriptLocalization.Get("social.bind"), GameCore.Data.Player.player_name), string.Format(I2.Loc.ScriptLocalization.Get("social.bindDescr"), GameCore.Data.Player.player_name), FENNOVO_ExtraButton.ButtonType.Main, new System.Action(this.FaceB.OnRewrite));
					}
					Log.WriteToScreen("SetTable Comparison INITED");
				}
				else if (this.socialActivityValue == SocialActivity.Odnoklassniki)
				{
					// isFriendsPanel switches between the friend list (a 500-unit clipped list
					// plus a back button) and the logged-in summary with action buttons.
					if (this.OK.isFriendsPanel)
					{
						// This 35-unit gap leaves room above the list, since btnBack is not
						// positioned by the cursor.
						this.currentBrickPosition += 35f;
						this.InitList(500);
						this.InitBackButton(new System.Action(this.OK.OnHideFriends));
					}
					else
					{
						this.InitSocialLoggedIn(string.Format(I2.Loc.ScriptLocalization.Get("Подключен аккаунт СоцСети"), UISocialMenu_Odnoklassniki.title), I2.Loc.ScriptLocalization.main_name + ": " + UISocialMenu_Odnoklassniki.userName, this.OK.IcoButton, UISocialMenu_Odnoklassniki.icoSize);
						this.currentBrickPosition += 5f;
						this.InitLongButtonPrefab("Friends", I2.Loc.ScriptLocalization.Get("Пригласить друга"), FENNOVO_ExtraButton.ButtonType.Main, new System.Action(this.OK.OnFriends));
						this.currentBrickPosition += 10f;
						this.InitLongButtonPrefab("OkGroup", I2.Loc.ScriptLocalization.Get("social.GoToGroup"), FENNOVO_ExtraButton.ButtonType.Main, new System.Action(this.OK.OnGameGroup));
						this.currentBrickPosition += 10f;
						this.InitLongButtonPrefab("ExitOk", string.Format(I2.Loc.ScriptLocalization.Get("social.exit"), UISocialMenu_Odnoklassniki.title), FENNOVO_ExtraButton.ButtonType.Additional, new System.Action(this.OK.OnLogOut));
						this.currentBrickPosition += 10f;
						this.InitSimpleText(I2.Loc.ScriptLocalization.Get("social.about"));
						this.currentBrickPosition += 30f;
					}
				}
				else if (this.socialActivityValue == SocialActivity.Vkontakte)
				{
					if (this.VK.isFriendsPanel)
					{
						this.currentBrickPosition += 35f;
						this.InitList(500);
						this.InitBackButton(new System.Action(this.VK.OnHideFriends));
					}
					else
					{
						this.InitSocialLoggedIn(string.Format(I2.Loc.ScriptLocalization.Get("Подключен аккаунт СоцСети"), UISocialMenu_VKontakte.title), I2.Loc.ScriptLocalization.main_name + ": " + UISocialMenu_VKontakte.userName, this.VK.IcoButton, UISocialMenu_VKontakte.icoSize);
						this.currentBrickPosition += 5f;
						this.InitLongButtonPrefab("Friends", I2.Loc.ScriptLocalization.Get("Пригласить друга"), FENNOVO_ExtraButton.ButtonType.Main, new System.Action(this.VK.OnFriends));
						this.currentBrickPosition += 10f;
						this.InitLongButtonPrefab("ExitVk", string.Format(I2.Loc.ScriptLocalization.Get("social.exit"), UISocialMenu_VKontakte.title), FENNOVO_ExtraButton.ButtonType.Additional, new System.Action(this.VK.OnLogOut));
						this.currentBrickPosition += 10f;
						this.InitSimpleText(I2.Loc.ScriptLocalization.Get("social.about"));
						this.currentBrickPosition += 30f;
						// brickGroups comes from the VK component and is placed like any other
						// brick, at the cursor and advancing it by its widget height.
						this.InitAdditionalWidget(this.VK.brickGroups);
					}
				}
				else if (this.socialActivityValue == SocialActivity.Facebook && !this.FaceB.isFriendsPanel)
				{
					this.InitSocialLoggedIn(string.Format(I2.Loc.ScriptLocalization.Get("Подключен аккаунт СоцСети"), "Facebook"), I2.Loc.ScriptLocalization.main_name + ": " + UISocialMenu_Facebook.userName, this.FaceB.IcoButton, UISocialMenu_Facebook.icoSize);
					this.currentBrickPosition += 5f;
					this.InitLongButtonPrefab("ExitFB", string.Format(I2.Loc.ScriptLocalization.Get("social.exit"), "Facebook"), FENNOVO_ExtraButton.ButtonType.Additional, new System.Action(this.FaceB.OnLogOut));
					this.currentBrickPosition += 10f;
					this.InitSimpleText(I2.Loc.ScriptLocalization.Get("social.about"));
					this.currentBrickPosition += 30f;
				}
				// The panel height is the cursor plus a 15-unit margin. Example: in unlinked mode
				// with a description of height 80 and one social brick of height 100, the cursor
				// reaches 12+80+5+100+5 = 202, giving a height of 217.
				this.panelMain.GetComponent<UI2DSprite>().height = 15 + (int)this.currentBrickPosition;
			}
			catch (System.Exception ex)
			{
				Log.WriteToScreen("SetTable EXCEPTION !!!! " + ex.Message);
			}
		}
		/// <summary>
		/// Closing does not hide anything here; it plays the close sound and queues a MainMenu
		/// request with ActionManager.
		/// </summary>
		public void OnClose()
		{
			AudioManager.PlaySound(AudioManager.SoundList.Close);
			ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
		}
		/// <summary>
		/// Hides every direct child of panelAnchor, including pooled clones, but keeps them in
		/// their dictionaries so later Init calls can reactivate them. Bricks that are not children
		/// of panelAnchor are not hidden by this loop.
		/// </summary>
		public void ResetScene()
		{
			foreach (Transform transform in this.panelAnchor.transform)
			{
				GeneralPrefs.SetObjActive(transform.gameObject, false);
			}
			this.currentBrickPosition = 0f;
		}
		/// <summary>
		/// The description brick's top edge is placed at the cursor, and the cursor then moves past
		/// the brick's widget height.
		/// </summary>
		private void InitDescription(string description)
		{
			GameCore.Data.GeneralPrefs.SetObjActive(this.brickDescription, true);
			this.brickDescription.transform.Find("Description").GetComponent<UILabel>().text = description;
			this.brickDescription.transform.localPosition = Vector3.down * this.currentBrickPosition;
			this.currentBrickPosition += (float)this.brickDescription.GetComponent<UIWidget>().height;
		}
		/// <summary>
		/// Overload for bricks that are always clickable; it forwards isActive as true.
		/// </summary>
		private void InitSocialPrefab(string key, Sprite ico, string title, Vector2 icoSize, Vector3 icoPos, System.Action callback)
		{
			this.InitSocialPrefab(key, ico, title, icoSize, icoPos, callback, true);
		}
		/// <summary>
		/// Reuses or creates a social brick under key, then sets its icon, title and callback. The
		/// reuse path first calls PrefabRestorator.RestoreClone2 with the prefab's transform, which
		/// the other pools do not do. A new clone is named after the prefab plus the key.
		/// </summary>
		private void InitSocialPrefab(string key, Sprite ico, string title, Vector2 icoSize, Vector3 icoPos, System.Action callback, bool isActive)
		{
			GameObject gameObject = null;
			if (this.dictSocials.ContainsKey(key))
			{
				gameObject = this.dictSocials[key];
				PrefabRestorator.RestoreClone2(this.prefabBrickSocial.transform, gameObject.transform);
			}
			else
			{
				gameObject = NGUITools.AddChild(this.panelAnchor, this.prefabBrickSocial);
				this.dictSocials.Add(key, gameObject);
				gameObject.name = this.prefabBrickSocial.name + "_" + key;
			}
			GeneralPrefs.SetObjActive(gameObject);
			gameObject.transform.Find("Ico").GetComponent<UI2DSprite>().sprite2D = ico;
			gameObject.transform.Find("Ico").GetComponent<UI2DSprite>().width = (int)icoSize.x;
			gameObject.transform.Find("Ico").GetComponent<UI2DSprite>().height = (int)icoSize.y;
			gameObject.transform.Find("Ico").transform.localPosition = icoPos;
			gameObject.transform.Find("Title").GetComponent<UILabel>().text = title;
			gameObject.GetComponent<FENNOVO_Button>().callback = callback;
			gameObject.transform.localPosition = Vector3.down * this.currentBrickPosition;
			this.currentBrickPosition += (float)gameObject.GetComponent<UIWidget>().height;
			// An inactive brick gets the gray shader on both the background and the icon, and the
			// callback set above is cleared again. This is why the callback assignment comes
			// first.
			if (!isActive)
			{
				gameObject.GetComponent<UI2DSprite>().shader = this.shaderGray;
				gameObject.transform.Find("Ico").GetComponent<UI2DSprite>().shader = this.shaderGray;
				gameObject.GetComponent<FENNOVO_Button>().callback = null;
			}
		}
		/// <summary>
		/// Places an externally owned widget at the cursor. The widget needs a UIWidget component,
		/// because its height is read to advance the cursor.
		/// </summary>
		private void InitAdditionalWidget(GameObject obj)
		{
			GeneralPrefs.SetObjActive(obj);
			obj.transform.localPosition = Vector3.down * this.currentBrickPosition;
			this.currentBrickPosition += (float)obj.GetComponent<UIWidget>().height;
		}
		/// <summary>
		/// Long buttons are positioned by their centre, unlike the top-anchored bricks. Each one
		/// takes its widget height plus a 10-unit gap. Example: with height 60 and cursor 100, num
		/// is 70, the button sits at y = -135, and the cursor moves to 170.
		/// </summary>
		private void InitLongButtonPrefab(string key, string title, FENNOVO_ExtraButton.ButtonType T, System.Action callback)
		{
			GameObject gameObject = null;
			if (this.dictLongButtons.ContainsKey(key))
			{
				gameObject = this.dictLongButtons[key];
			}
			else
			{
				gameObject = NGUITools.AddChild(this.panelAnchor, this.prefabLongButton);
				this.dictLongButtons.Add(key, gameObject);
				gameObject.name = this.prefabLongButton.name + "_" + key;
			}
			GeneralPrefs.SetObjActive(gameObject);
			gameObject.GetComponent<FENNOVO_ExtraButton>().labelTop.GetComponent<UILabel>().text = title;
			// SwitchType is applied on every call, because a reused pooled button may have been
			// set up with the other type last time.
			gameObject.GetComponent<FENNOVO_ExtraButton>().SwitchType(T);
			gameObject.GetComponent<FENNOVO_ExtraButton>().callback = callback;
			float num = 10f + (float)gameObject.GetComponent<UIWidget>().height;
			gameObject.transform.localPosition = Vector3.down * (this.currentBrickPosition + 0.5f * num);
			this.currentBrickPosition += num;
		}
		/// <summary>
		/// Sizes the friend list's clip region to a fixed 550 wide by height and resets clipOffset
		/// to zero, so the list starts from its top on every rebuild. Like long buttons, it is
		/// positioned by its centre: with cursor 35 and height 500, it sits at y = -285 and the
		/// cursor ends at 535.
		/// </summary>
		private void InitList(int height)
		{
			float num = (float)height;
			GeneralPrefs.SetObjActive(this.brickListOfObjects);
			this.brickListOfObjects.transform.localPosition = Vector3.down * (this.currentBrickPosition + 0.5f * num);
			this.brickListOfObjects.GetComponent<UIPanel>().clipOffset = Vector2.zero;
			this.brickListOfObjects.GetComponent<UIPanel>().baseClipRegion = new Vector4(0f, 0f, 550f, num);
			this.brickListOfObjects.GetComponent<FENNOVO_ScrollViewUpdater>().timeToUpdate = 0.2f;
			this.currentBrickPosition += num;
		}
		/// <summary>
		/// The logged-in brick is filled with text and an icon before it is activated and placed.
		/// The name label is reached through getSocialLoggedInName, which other code can also use
		/// to update the name later.
		/// </summary>
		private void InitSocialLoggedIn(string title, string namelabel, Sprite ico, Vector2 icoSize)
		{
			this.brickSocialLoggedIn.transform.Find("LabelLoggedIn").GetComponent<UILabel>().text = title;
			this.getSocialLoggedInName.text = namelabel;
			this.brickSocialLoggedIn.transform.Find("IcoBg/SocialIco").GetComponent<UI2DSprite>().sprite2D = ico;
			this.brickSocialLoggedIn.transform.Find("IcoBg/SocialIco").GetComponent<UI2DSprite>().width = (int)icoSize.x;
			this.brickSocialLoggedIn.transform.Find("IcoBg/SocialIco").GetComponent<UI2DSprite>().height = (int)icoSize.y;
			GeneralPrefs.SetObjActive(this.brickSocialLoggedIn);
			this.brickSocialLoggedIn.transform.localPosition = Vector3.down * this.currentBrickPosition;
			this.currentBrickPosition += (float)this.brickSocialLoggedIn.GetComponent<UIWidget>().height;
		}
		/// <summary>
		/// Finds the LabelName child on every access. The path must match the brick's hierarchy, or
		/// accessing text on the result fails.
		/// </summary>
		public UILabel getSocialLoggedInName
		{
			get
			{
				return this.brickSocialLoggedIn.transform.Find("LabelName").GetComponent<UILabel>();
			}
		}
		/// <summary>
		/// Sets the label text and calls UpdateNGUIText before reading the widget height that
		/// advances the cursor.
		/// </summary>
		private void InitSimpleText(string title)
		{
			this.brickSimpleLabel.GetComponent<UILabel>().text = title;
			this.brickSimpleLabel.GetComponent<UILabel>().UpdateNGUIText();
			GeneralPrefs.SetObjActive(this.brickSimpleLabel);
			this.brickSimpleLabel.transform.localPosition = Vector3.down * this.currentBrickPosition;
			this.currentBrickPosition += (float)this.brickSimpleLabel.GetComponent<UIWidget>().height;
		}
		/// <summary>
		/// Shows the back button and swaps its callback. It does not use or move the layout cursor,
		/// so the button keeps the position set in the scene.
		/// </summary>
		private void InitBackButton(System.Action callback)
		{
			GeneralPrefs.SetObjActive(this.btnBack);
			this.btnBack.GetComponent<FENNOVO_Button>().callback = callback;
		}
		/// <summary>
		/// Fills the server line from otherChar and the current line from the player's data, then
		/// places the comparison brick at the cursor. otherChar must be non-null here; SetTable
		/// makes sure of that.
		/// </summary>
		private void InitComparison(string socialName)
		{
			this.brickComparison.transform.Find("ServerDescription").GetComponent<UILabel>().text = string.Format(I2.Loc.ScriptLocalization.Get("social.text2"), socialName);
			this.InitComparisonLine(this.brickComparison.transform.Find("Server"), this.otherChar.charName, this.otherChar.charAva, this.otherChar.lvl, this.otherChar.statStr, this.otherChar.statHealth, this.otherChar.statDef);
			this.InitComparisonLine(this.brickComparison.transform.Find("Current"), GameCore.Data.Player.player_name, GameCore.Data.Player.str_avatar, GameCore.Data.Player.level, GameCore.Data.Player.strength, GameCore.Data.Player.health, GameCore.Data.Player.defense);
			GeneralPrefs.SetObjActive(this.brickComparison);
			this.brickComparison.transform.localPosition = Vector3.down * this.currentBrickPosition;
			this.currentBrickPosition += (float)this.brickComparison.GetComponent<UIWidget>().height;
		}
		/// <summary>
		/// Stone buttons pair a button child named Btn with a Description label. The description is
		/// prefixed with an NGUI colour tag. The brick is top-anchored at the cursor, and the
		/// cursor moves by its full height with no extra gap.
		/// </summary>
		private void InitStoneButtonPrefab(string key, string title, string description, FENNOVO_ExtraButton.ButtonType T, System.Action callback)
		{
			GameObject gameObject = null;
			if (this.dictStoneButtons.ContainsKey(key))
			{
				gameObject = this.dictStoneButtons[key];
			}
			else
			{
				gameObject = NGUITools.AddChild(this.panelAnchor, this.prefabStoneButton);
				this.dictStoneButtons.Add(key, gameObject);
				gameObject.name = this.prefabStoneButton.name + "_" + key;
			}
			GeneralPrefs.SetObjActive(gameObject);
			gameObject.transform.Find("Btn").GetComponent<FENNOVO_ExtraButton>().labelTop.GetComponent<UILabel>().text = title;
			gameObject.transform.Find("Btn").GetComponent<FENNOVO_ExtraButton>().SwitchType(T);
			gameObject.transform.Find("Btn").GetComponent<FENNOVO_ExtraButton>().callback = callback;
			gameObject.transform.Find("Description").GetComponent<UILabel>().text = "[969696]" + description;
			float num = (float)gameObject.GetComponent<UIWidget>().height;
			gameObject.transform.localPosition = Vector3.down * this.currentBrickPosition;
			this.currentBrickPosition += num;
		}
		/// <summary>
		/// Must be called before a batch of InitFriend calls. It hides every child of the list
		/// brick, which frees all pooled rows, and restarts the row cursor at the top.
		/// </summary>
		public void PrepareList()
		{
			foreach (Transform transform in this.brickListOfObjects.transform)
			{
				GameCore.Data.GeneralPrefs.SetObjActive(transform.gameObject, false);
			}
			this.currentFriendPosition = 0f;
		}
		/// <summary>
		/// Returns the first inactive pooled row, or clones a new one when all rows are in use.
		/// Each returned row gets the pixel sprite tinted black as a blank image and is placed 70
		/// units below the previous one. Example: the third row after PrepareList sits at y = -140.
		/// The caller fills in the row's content.
		/// </summary>
		public GameObject InitFriend()
		{
			GameObject gameObject = null;
			using (List<GameObject>.Enumerator enumerator = this.listOfFriends.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					GameObject current = enumerator.Current;
					if (!current.activeSelf)
					{
						gameObject = current;
						break;
					}
				}
			}
			if (gameObject == null)
			{
				gameObject = NGUITools.AddChild(this.brickListOfObjects, this.prefabFriend);
				this.listOfFriends.Add(gameObject);
			}
			gameObject.transform.Find("Panel/IMG").GetComponent<UI2DSprite>().sprite2D = this.sprPixel;
			gameObject.transform.Find("Panel/IMG").GetComponent<UI2DSprite>().color = Color.black;
			gameObject.SetActive(true);
			gameObject.transform.localPosition = Vector3.down * this.currentFriendPosition;
			this.currentFriendPosition += 70f;
			return gameObject;
		}
		/// <summary>
		/// Writes one comparison row: name, avatar through the scene state's GetSmallAvatar, level
		/// through a localized format string, and the three stats as plain integers. Each child
		/// path must exist under the anchor.
		/// </summary>
		private void InitComparisonLine(Transform anchor, string nameTxt, string ava, int lvl, int str, int health, int def)
		{
			anchor.Find("Name").GetComponent<UILabel>().text = nameTxt;
			ActionManager.Instance.State.TUT_Mnaiken.GetSmallAvatar(anchor.Find("Ava/IMG").GetComponent<UI2DSprite>(), ava);
			anchor.Find("Lvl").GetComponent<UILabel>().text = string.Format(I2.Loc.ScriptLocalization.Get("clan.bonuses.lvl"), lvl);
			anchor.Find("Stats/armor/armorLabel").GetComponent<UILabel>().text = def.ToString();
			anchor.Find("Stats/health/healthLabel").GetComponent<UILabel>().text = health.ToString();
			anchor.Find("Stats/attack/attackLabel").GetComponent<UILabel>().text = str.ToString();
		}
		/// <summary>
		/// Chooses which layout SetTable builds: the unlinked chooser, the comparison of two
		/// characters, or the logged-in view for one network.
		/// </summary>
		public enum SocialActivity
		{
			None,
			Comparison,
			Vkontakte,
			Odnoklassniki,
			Facebook
		}
		/// <summary>
		/// Snapshot of a character for the comparison view. The parameterless constructor leaves
		/// both strings null, which is why SetTable fills them when it creates a placeholder.
		/// </summary>
		public class OtherCharacter
		{
			public string charName;
			public string charAva;
			public int lvl;
			public int statStr;
			public int statHealth;
			public int statDef;
			public SocialMenuRequest.SocialType social;
			public OtherCharacter()
			{
			}
			/// <summary>
			/// Reads the character from a JSON response. Each field is read with a fallback passed
			/// as the second argument: empty strings for text and 0 for numbers. The network type
			/// comes from the caller, not from the JSON.
			/// </summary>
			public OtherCharacter(JSONObject response, SocialMenuRequest.SocialType newSocial)
			{
				this.charName = response.DefGetString("player_name", string.Empty);
				this.charAva = response.DefGetString("ava", string.Empty);
				this.lvl = response.DefGetInt("level", 0);
				this.statStr = response.DefGetInt("strength", 0);
				this.statHealth = response.DefGetInt("health", 0);
				this.statDef = response.DefGetInt("defense", 0);
				this.social = newSocial;
			}
		}
	}
}
