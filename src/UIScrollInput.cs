using UnityEngine;
using GameCore.Common;
using GameCore.Tools;
using GameCore.UI;
using GameCore.UI.Tooltip;
using GameCore.UI.Clan;
using GameCore.Net;

public class UIScrollInput : MonoBehaviour
{
	// 0 - UIInput!!!
	// 0 - 1 - UILabel!!!
	// Self - UIScrollView
	private UIInput inputField;
	private UILabel inputLabel;
	private UIScrollView inputScroll;
	public Vector3 startMove;

    private float lastPosition = 0;

    //выбирает из всех дочерних объектов нужные
    public void setAllComponent()
	{
        //перебираем всех дочерних обьеков (1. на банковке диалоги на добавление серебра и золота)
		for (int i = 0; i < gameObject.transform.childCount;i++)
		{
			if(gameObject.transform.GetChild(i).gameObject.GetComponent<UIInput>() != null)
			{
                //выбираем дочерний объект с компонентом UIInput
				inputField = gameObject.transform.GetChild(i).gameObject.GetComponent<UIInput>();
                //для него же выбираем UILabel
                inputLabel = inputField.label;
			}
		}
        //если на объекте есть UIScrollView то присваиваем его к переменной
		if(gameObject.GetComponent<UIScrollView>() != null)
		{
			inputScroll = gameObject.GetComponent<UIScrollView>();
		}
        //запускаем событие OnTextEdit на объекте class UIScrollInput при изменении его UIInput
        EventDelegate.Add(inputField.onChange, () => { OnTextEdit(); });

        //задаем позицию наверху

        inputScroll.UpdatePosition();

		return;
	}

        public void OnEnable()
		{

        }

    private void Update()
    {

    }
    public void OnTextEdit()
    {
        float currentPosition = inputLabel.localSize.y;

        int index = inputField.cursorPosition;

        Debug.Log("CursorPos = " + index);
        // Scrolls only after the label's height changes and is above 84, by 0.46 of the change: a
        // height going from 84 to 100 moves 7.36.
        if (currentPosition != lastPosition && currentPosition > 84)
        {
            Debug.Log("text y space = " + currentPosition);
            inputScroll.MoveRelative(new Vector3(0, (currentPosition - lastPosition)* 0.46f, 0));
        }
        Debug.Log("custom movement = " + inputScroll.currentMomentum);
        lastPosition = currentPosition;



    }

    private void Start()
    {
        setAllComponent();
    }

}
