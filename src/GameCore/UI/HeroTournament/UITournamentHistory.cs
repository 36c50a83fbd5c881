/*
 * Fills the tournament history window from a PanelDataHistory. Set clears the table, writes the
 * date and tournament type header and the member count, and then adds rows in order. The rows are
 * the winners, the finalists, and the semifinalist names joined into one text row.
 * PanelsReposition stacks the rows vertically, with a gap that depends on the row type. Set runs
 * it once, and Update runs it on five more frames. Other code reaches the window through the
 * lazily resolved Inst.
 */
using UnityEngine;
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;
using GameCore.Net;
using I2.Loc;


namespace GameCore.UI.HeroTournament
{
    public class UITournamentHistory : MonoBehaviour
    {
        static UITournamentHistory InstVal;
        [Header("Префабы", order = 1)]
        public GameObject playerPanel;
        public GameObject sepLine;
        public GameObject textSFinalist;

        [Header("Настройки", order = 1)]
        public Color goldColor;
        public Color silverColor;
        public Color bronzeColor;


        [Header("Объекты формы", order = 1)]
        public GameObject table;
        public UILabel dateLable;
        public UILabel membersCountLabel;

        /// <summary>
        /// These are vertical gaps in local units: 45 before a row whose root has a UILabel, 75
        /// before any other row, and 10 added back around title rows.
        /// </summary>
        int posDown1 = 45;
        int posDown2 = 75;
        int posDownDiv = 10;
        int updateTimes;

        /// <summary>
        /// These are hex colours written into NGUI [rrggbb] tags: the dark one for fixed text, the
        /// light one for values.
        /// </summary>
        string colorDarkStr = "866641";
        string colorLightStr = "c9b787";

        public static UITournamentHistory Inst
        {
            get
            {
                // This resolves through the UIHeroTournament scene component. The Unity object
                // check also resolves again after the cached window is destroyed.
                if(!InstVal)
                    InstVal = GameCore.Common.ActionManager.Instance.State.GetSceneComponent<UIHeroTournament>().HistoryDataComponent;

                return InstVal;
            }
        }

        /// <summary>
        /// This returns true only in the HeroTournamentMain state with the window active. With
        /// isClose set, it also hides the window.
        /// </summary>
        static public bool CheckShownHistory(bool isClose)
        {
            if(StateMachine.inst.state == StateMachine.GameState.HeroTournamentMain
                && Inst.gameObject.activeSelf)
            {
                if(isClose)
                    GeneralPrefs.SetObjActive(Inst.gameObject, false);
                return true;
            }
            return false;
        }

        void Update()
        {
            if(updateTimes > 0)
            {
                updateTimes--;
                PanelsReposition();
            }
        }
        void OnDisable()
        {
        }


        public enum WinType
        {
            Bronze,
            Silver,
            Gold
        }
        /// <summary>
        /// This adds a section header from the sepLine prefab, with the title written into its
        /// first child's label.
        /// </summary>
        public void AddPanel(string title, WinType winType)
        {
            var titleObj = NGUITools.AddChild(table.gameObject, sepLine);
            titleObj.SetActive(true);

            titleObj.transform.GetChild(0).gameObject.GetComponent<UILabel>().text = title;
        }

        /// <summary>
        /// The textSFinalist prefab carries the UILabel on its root, so PanelsReposition uses the
        /// 45 gap before this row.
        /// </summary>
        public void AddPanel(string text)
        {
            var lableObj = NGUITools.AddChild(table.gameObject, textSFinalist);
            lableObj.SetActive(true);

            lableObj.GetComponent<UILabel>().text = text;
        }

        public void AddPanel(string Name, string Avatar, WinType winType, int id)
        {
            var panelCmd = NGUITools.AddChild(table.gameObject, playerPanel);
            panelCmd.SetActive(true);

            panelCmd.transform.GetChild(0).gameObject.GetComponent<UILabel>().text = Name;

            ActionManager.Instance.State.TUT_Mnaiken.GetSmallAvatar(panelCmd.transform.Find("IMG").GetComponent<UI2DSprite>(), Avatar);

            // Children 2 and 3 mark silver and gold. A Bronze row shows neither.
            panelCmd.transform.GetChild(2).gameObject.SetActive(winType == WinType.Silver);
            panelCmd.transform.GetChild(3).gameObject.SetActive(winType == WinType.Gold);

            FENNOVO_Button btn = panelCmd.transform.Find("Btn").GetComponent<FENNOVO_Button>();
            // The prefab's click handlers are cleared first. The click then opens a profile only
            // for a positive id that is not the local player.
            btn.onClick.Clear();
            EventDelegate.Add(btn.onClick, delegate
                {
                    if(id > 0 && id != Player.player_id)
                    {
                        AudioManager.PlaySound(AudioManager.SoundList.LinkClick);
                        ActionManager.RequestClass_add(ActionManager.RequestTypes.OtherProfile, id);
                    }
                }
            );
        }

        /// <summary>
        /// Rows are placed top-down starting from -10. Only names containing "title" after their
        /// first character count as titles. Example: a title followed by a player row puts the
        /// title at y 0 (-10 + 10). The player row then lands at 0 - 75 + 10 = -65.
        /// </summary>
        public void PanelsReposition()
        {
            var pos = -posDownDiv;
            for(int i = 0; i < table.gameObject.transform.childCount; i++)
            {
                var panelCommander = table.gameObject.transform.GetChild(i).gameObject;

                if(panelCommander.name.IndexOf("title") > 0)
                    pos += posDownDiv;

                // This changes only y, moving the row to pos and keeping x and z.
                panelCommander.transform.localPosition += Vector3.up * (-panelCommander.transform.localPosition.y + pos);

                if(i < table.gameObject.transform.childCount - 1)
                {
                    if(table.gameObject.transform.GetChild(i + 1).gameObject.GetComponent<UILabel>() != null)
                        pos -= posDown1;
                    else
                        pos -= posDown2;

                    if(panelCommander.name.IndexOf("title") > 0)
                        pos += posDownDiv;
                }
            }
        }

        public void Set(UIHeroTournament.PanelDataHistory data)
        {
            Debug.Log("Заполнить окно истории турнира. FinalistCount = " + data.finalists.Count);
            SetNull();

            dateLable.text = "[" + colorDarkStr + "]" + data.startTime.ReturnDate() + ", ";
			
			// Type ids 4 and 5 get fixed localized names. Every other type is shown as winners
			// against members.
			if(data.tornTypeData.typeId == 4)
			{
				dateLable.text += ScriptLocalization.Get("Турнир новичков");
			}
			else
			if(data.tornTypeData.typeId == 5)
			{
				dateLable.text += ScriptLocalization.Get("Турнир охотников");
			}
			else
			{
				dateLable.text += string.Format(ScriptLocalization.fight_tornament_name_XvsY, 
					"[" + colorLightStr + "]" + data.tornTypeData.winners + "[" + colorDarkStr + "]",
					"[" + colorLightStr + "]" + data.tornTypeData.members
				);
			}


            membersCountLabel.text = "[" + colorDarkStr + "]" + 
                    string.Format(ScriptLocalization.fight_tornament_membersVisited, "[" + colorLightStr + "]" + data.countPlayers);
            AddPanel(ScriptLocalization.Get("Победитель"), WinType.Gold);
            foreach(var c in data.winners)
            {
                AddPanel(c.name, c.avatar, WinType.Gold, c.id);
            }

            AddPanel(ScriptLocalization.Get("Финалисты"), WinType.Silver);
            foreach(var c in data.finalists)
            {
                AddPanel(c.name, c.avatar, WinType.Silver, c.id);
            }

            AddPanel(ScriptLocalization.Get("Полуфиналисты"), WinType.Bronze);
            string halfStr = string.Empty;
            foreach(var c in data.halfFinalist)
            {
                // A separator is added only after something longer than one character is already
                // in the string.
                if(halfStr.Length > 1)
                    halfStr += ", ";

                halfStr += c.name;
            }
            AddPanel(halfStr);


            PanelsReposition();
            // Destroy in SetNull takes effect only after the current frame's update, so the first
            // layout still counts the old rows. The five later passes in Update lay out the new
            // rows alone.
            updateTimes = 5;
        }

        public void SetNull()
        {
            foreach(Transform child in table.transform)
            {
                Destroy(child.gameObject);
            }
        }
    }
}
