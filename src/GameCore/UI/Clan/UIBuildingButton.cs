/*
 * Sets one building button's look from a BuildingInfoBase. It chooses among three icons (under
 * construction, not yet built, built), shows the level badge, countdown and matching shadow, and
 * colours the name, adding a bonus percentage when a buff is active. Buttons typed as Bank are
 * left untouched by Init.
 */
using UnityEngine;
using GameCore.Common;
using GameCore.Data;
using GameCore.UI.Maniken;
using GameCore.Tools;
using FENNOVO;

namespace GameCore.UI.Clan
{
	public class UIBuildingButton : MonoBehaviour
	{
		public BuildingType type;
		public UI2DSprite iconStart;
		public UI2DSprite icon;
		public UI2DSprite iconConstruct;
		public UILabel name;
		public UILabel cooldown;
		public UI2DSprite cooldownIcon;
		public GameObject levelPanel;
		public GameObject shadow;
		public GameObject shadowBig;

		public void Init(BuildingInfoBase info)
		{
			if(type != BuildingType.Bank)
			{
				this.cooldown.text = StringTools.SecondsToCooldown(info.timeToBuild);
				this.cooldownIcon.gameObject.SetActive(info.inProgress);
				this.shadow.SetActive(!info.inProgress);
				this.shadowBig.SetActive(info.inProgress);
				// Construction takes precedence: while inProgress only iconConstruct shows, and
				// the badge appears only when the building already had a level before this
				// construction.
				if(info.inProgress)
				{
					this.iconConstruct.gameObject.SetActive(true);
					this.iconStart.gameObject.SetActive(false);
					this.icon.gameObject.SetActive(false);
					if(info.level > 0)
					{
						this.levelPanel.SetActive(true);
						this.levelPanel.transform.GetChild(0).GetComponent<UILabel>().text = info.level.ToString();
					}
					else
					{
						this.levelPanel.SetActive(false);
					}
				}
				else
				{
					if(info.level > 0)
					{
						this.iconConstruct.gameObject.SetActive(false);
						this.iconStart.gameObject.SetActive(false);
						this.icon.gameObject.SetActive(true);
						this.levelPanel.SetActive(true);
						// Only this branch checks that the badge's first child has a UILabel
						// before writing the level.
						UILabel lt = this.levelPanel.transform.GetChild(0).GetComponent<UILabel>();
						if(lt != null)
						{
							lt.text = info.level.ToString();
						}
					}
					else
					{
						this.iconConstruct.gameObject.SetActive(false);
						this.iconStart.gameObject.SetActive(true);
						this.icon.gameObject.SetActive(false);
						this.levelPanel.SetActive(false);
					}
				}
				// The buff is shown as a new line appended to the localized name through
				// postString, for example "\n+10" followed by the localized "%". With no buff the
				// suffix is cleared so an old percentage does not remain.
				if(info.buffBonus > 0)
				{
					this.name.color = UIClanMain.inst.colorBuildBonus;
					this.name.GetComponent<FENNOVO_Localize>().postString = "\n+" + info.buffBonus.ToString() + I2.Loc.ScriptLocalization.Get("%");
				}
				else
				{
					this.name.color = UIClanMain.inst.colorBuildNormal;
					this.name.GetComponent<FENNOVO_Localize>().postString = string.Empty;
				}
				this.name.GetComponent<FENNOVO_Localize>().ForceUpdate();
			}
		}
	}
}
