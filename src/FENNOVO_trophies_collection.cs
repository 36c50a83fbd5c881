/*
 * Keeps a small ring cache of trophy sprites built from textures in Resources. A repeated id
 * returns the cached sprite; a new id overwrites the slot at icons_stepper, and the old texture is
 * unloaded.
 */
using UnityEngine;
using GameCore;
using GameCore.Data;

/// <summary>
/// общий инструмент работы с иконками трофеев
/// </summary>
public class FENNOVO_trophies_collection:MonoBehaviour
{
    const int Max_icons = 20;
    int Max_icon_number = 19;
    
	public class Icons
	{
	    public Sprite  Spr;
	    public int id = -1;
	}

	int icons_stepper;
    Icons[] icons_list = new Icons[Max_icons];
   
    public Sprite Get_trophie(int id)
    {
        Debug.LogFormat("Get_trophie id={0}",id);
        
        // Ids above 19 are clamped, so every higher id shares the icon for 19.
        if (id > Max_icon_number) id = Max_icon_number;
        for (int i =0; i< Max_icons; i++)
        {
            // Null slots are filled here so the later access through icons_stepper finds an
            // object.
            if(icons_list[i] == null)
            {
                icons_list[i] = new Icons();
            }
            if (icons_list[i].id == id && icons_list[i].Spr != null)
                return icons_list[i].Spr;
        }
        Texture2D myTexture = (Texture2D)Resources.Load("Trophies_icons/" + id.ToString() + "_");
        if (icons_list[icons_stepper].Spr != null) Resources.UnloadAsset(icons_list[icons_stepper].Spr.texture);
        Sprite spr = icons_list[icons_stepper].Spr = Sprite.Create(myTexture, new Rect(0, 0, myTexture.width, myTexture.height), Vector2.zero);
        icons_list[icons_stepper].id = id;
        icons_stepper++;
        // The stepper wraps at Max_icon_number, so new icons cycle through slots 0 to 18.
        if (icons_stepper == Max_icon_number) icons_stepper = 0;
        return spr;
    }
}
