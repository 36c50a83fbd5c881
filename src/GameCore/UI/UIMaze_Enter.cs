/*
 * Drives the maze entry panel. Set writes heart and key counts onto labels of a lazily cached
 * scene instance. The enter button plays the door and scene tweens, switches to the maze map
 * behind a black flash and marks the player as in the maze. Tweens are handed to a reset helper
 * whenever the panel is disabled.
 */
using UnityEngine;
using GameCore.Common;
using GameCore.Data;
using static GameCore.Common.StateMachine;
using GameCore.UI.Common;

namespace GameCore.UI
{
    public class UIMaze_Enter : MonoBehaviour, UIRootNode
    {
		public UI2DSprite sprGirlHalp;
		
        public UILabel labelHearts;
        public UILabel labelkeys;

        public TweenPosition tweenDoor = null;
        public TweenPosition tweenScenePos = null;
        public TweenScale tweenSceneScale = null;
        public TweenAlpha tweenResurses = null;

		public FENNOVO_NewHalperScript hapler;

		static public UIMaze_Enter Inst
		{
			get
			{
				// The scene lookup runs only on first access or after the cached reference has
				// become null.
				if (InstVal == null)
				{
					InstVal = ActionManager.Instance.State.GetSceneComponent<UIMaze_Enter>();
				}
				return InstVal;
			}
		}
		static private UIMaze_Enter InstVal = null;

        static public void Set(PanelData data)
        {
            Inst.labelHearts.text = data.heartValue.ToString();
            Inst.labelkeys.text = data.keyValue.ToString();
            memoryData = data;
			// The tutorial check runs here only while the panel is visible; OnEnable runs it when
			// the panel appears later.
			if(Inst.gameObject.activeSelf)
				UIMaze_Map.CheckToturial();
        }

        public class PanelData
		{
			public int heartValue;
			public int keyValue;
		}

		static private PanelData memoryData = null;

        void OnDisable()
        {
            SetNull();
        }

		void OnEnable()
		{
			UIMaze_Map.CheckToturial();
		}

		private void SetNull()
		{
			GeneralPrefs.SetTweensToNull(true, tweenDoor, tweenSceneScale, tweenScenePos, tweenResurses);
		}

		public void OnInfo()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

            ActionManager.RequestClass_add(ActionManager.RequestTypes.PanelInfoText, "maze");
        }

        public void OnEnter()
        {
            // An enabled door tween means the entry animation is already playing, so repeated
            // clicks do nothing.
            if (tweenDoor.enabled)
                return;
				
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

            GeneralPrefs.PlayTweenAnimations(tweenDoor, tweenSceneScale, tweenScenePos, tweenResurses);

            ActionManager.Instance.State.Flash.PlayForward(GameState.MazeMap, true, 0.8f, Color.black);

			Player.isInMaze = true;
        }

    }
}
