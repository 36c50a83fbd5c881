using UnityEngine;
using GameCore.Common;
using GameCore.Tools;
using GameCore.UI;
using GameCore.UI.Tooltip;
using GameCore.UI.Clan;
using GameCore.Net;

public class UIObjectList : MonoBehaviour
{
	public Vector3 padding = new Vector3 (0, 5, 0);

	[HideInInspector]
	public float listHeight;
	
	void Start ()
	{
	
	}

    //располагает видимые дочерние объекты друг под другом и задает высоту
	public void resetPositions()
	{
		Vector3 position = new Vector3(0,0,0);
	
		listHeight = 0;

        //обращаемся к дочерним диалогам по порядку
		for (int i = 0; i < gameObject.transform.childCount;i++)
		{
            //если объект видимый
			if(gameObject.transform.GetChild(i).gameObject.activeSelf == true)
			{
                  //приравниваем позицию к текущему индексу счетчика
				gameObject.transform.GetChild(i).gameObject.transform.localPosition = position;
                //изменяем локальную позицию
				position += -padding;
			}
		}
		//задаем высоту листа (строчек)
		listHeight = -position.y;
		
	}

}
