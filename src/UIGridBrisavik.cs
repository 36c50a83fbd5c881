using UnityEngine;
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Tools;
using GameCore.UI;
using GameCore.UI.Tooltip;
using GameCore.UI.Clan;
using GameCore.Net;

public class UIGridBrisavik : MonoBehaviour
{
	public float width;
	public float height;

    //номер ряда со счетом сначала
	public int rowCount;
    //номер колонки с счетом сначала
	public int columnCount;

    //пробелы по высоте
	public float rowSpace;
    //пробелы по ширине
	public float columnSpace;

	public float frameWidht;

	public float frameHeight;

	public float resizeValue = 1;

	public Vector3 startMove = new Vector3(0,0,0);

	List<UI2DSprite> spriteList = new List<UI2DSprite>();

	//исходные размеры спрайтов до масштабирования
	Dictionary<UI2DSprite, Vector2> baseSizes = new Dictionary<UI2DSprite, Vector2>();

	void Start ()
	{
	}
	
	//изменяет позиции всех элементов
	//@sprite.height/width изменяются для перетекания их в элемент (масштаб)
	//@sprite.gameObject.transform.localPosition = position;
	public void resetPosition()
	{
		height = 0;
		spriteList.Clear();
		for (int i = 0; i < gameObject.transform.childCount;i++)
		{
			if(gameObject.transform.GetChild(i).gameObject.GetComponent<UI2DSprite>() != null)
			{
                //то добавляем объект в список
                spriteList.Add(gameObject.transform.GetChild(i).gameObject.GetComponent<UI2DSprite>());
			}
		}
		//инициируем счетчик
		int whereColumn = 0;
		int whereRow = 0;
		//начальное значение позиции
		Vector3 position = new Vector3(0,0,0);
        //наибольшая высота спрайта в текущем ряду
		float rowResize = 0;
        //наибольшая ширина ряда
		float maxRowWidth = 0;

		for (int i = 0; i < spriteList.Count;i++)
		{
			//позиция счетчика
			Debug.Log("position " + i);
			
			//задаем новые значений ширин для спрайтов
			if (!baseSizes.ContainsKey(spriteList[i]))
			{ baseSizes[spriteList[i]] = new Vector2(spriteList[i].width, spriteList[i].height); }
			spriteList[i].width = Mathf.RoundToInt(baseSizes[spriteList[i]].x * resizeValue);
			spriteList[i].height = Mathf.RoundToInt(baseSizes[spriteList[i]].y * resizeValue);
			
			spriteList[i].gameObject.transform.localPosition = position;
			
			//если размер спрайта больше изменяем высоту ряда
			if (spriteList[i].height > rowResize)
			{
				rowResize = spriteList[i].height;
			}

			// The width is measured for every sprite. Three 40-wide sprites with
			// columnSpace 10 give 40+10+40+10+40 = 140.
			if (position.x + spriteList[i].width > maxRowWidth)
			{ maxRowWidth = position.x + spriteList[i].width; }

			// The last sprite does not advance the position, so position.y stays on the last row's
			// top.
			if (i == spriteList.Count - 1)
			{
				break;
			}

            whereColumn += 1;
            //если номер колонки больше наибольшего номера колонки, переходим на новый ряд
            if (whereColumn >= columnCount)
            {
                whereColumn = 0;
                whereRow += 1;
                position = new Vector3(0, position.y - (rowResize + rowSpace), 0);
                rowResize = 0;
            }
            else
			{
                //добавляем расстояние между этим элементом и следующим
                position += new Vector3(spriteList[i].width + columnSpace, 0, 0);
			}
		}

        // For two rows of height 50 with rowSpace 10, position.y is -60, so the height is 60 + 50
        // + 10 = 120.
        height = -position.y + rowResize + rowSpace;
        width = maxRowWidth;
    }

	// Update is called once per frame
	void Update ()
	{
	
	}
	
}
