/*
 * One selectable coat-of-arms button in the clan settings. Set takes the sprite by index from
 * ActionManager.Icons.clan_herb_sprites and starts it unchosen. It also adds a click handler that
 * reports gerbId to the settings object, if one is set.
 */
using UnityEngine;
using GameCore.Tools;
using GameCore.Data;
using GameCore.Common;
using GameCore.UI.Animations;
using GameCore.UI.Common;

using I2.Loc;


public class UIClanGerbButton : MonoBehaviour
{
	public int gerbId;

	public Shader grayShader;
	public Shader colorShader;

	
	private bool _chosen;
    public bool chosen
    {
        get
        {
            return _chosen;
        }
        set
        {
            _chosen = value;
            // Chosen buttons use the color shader and others the gray one. The sprite's Update is
            // called right away so the shader change shows without waiting.
            if (value)
                gameObject.GetComponent<UI2DSprite>().shader = colorShader;
            else
                gameObject.GetComponent<UI2DSprite>().shader = grayShader;
            
            gameObject.GetComponent<UI2DSprite>().Update();
        }
    }

	public UIClanSettings settingObject;

	void Start ()
	{
	}

	public void Set(UIClanSettings settingsObj, int gerbIndex)
	{
		gerbId = gerbIndex;
		gameObject.GetComponent<UI2DSprite>().sprite2D = ActionManager.Icons.clan_herb_sprites[gerbIndex];
		chosen = false;
		settingObject = settingsObj;
		EventDelegate.Add(this.gameObject.GetComponent<UIButton>().onClick,delegate
        {
            if (settingObject!=null)
            {
                settingObject.choseGerb(gerbId);
            }
        });
	}

	void Update ()
	{
	}
}
