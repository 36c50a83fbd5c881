/*
 * A pressed UI toggle that switches every object in listGameObjects on or off together. It tints
 * its own UIWidget white when the objects are on and colorDeact when they are off.
 */
using System.Collections.Generic;
using UnityEngine;

using GameCore.Data;

public class TestObjectDeactivator : MonoBehaviour
{
    private UIWidget widgt = null;
    public List<GameObject> listGameObjects = new List<GameObject>();
    public Color colorDeact = Color.gray;
    private Color colorAct = Color.white;

    void Awake()
    {
        widgt = GetComponent<UIWidget>();
        if (widgt == null)
        {
            //	--- Данных нет - объект не UI
            return;
        }
        if (listGameObjects.Count > 0)
        {
            // Only the first object's state decides the tint.
            if (listGameObjects[0].activeSelf) GetComponent<UIWidget>().color = colorAct;
            else GetComponent<UIWidget>().color = colorDeact;
        }
    }

    void OnPress(bool isPressed)
    {
        if (isPressed)
        {
            if (listGameObjects.Count > 0)
            {
                // All objects get the opposite of the first object's state, so mixed states become
                // uniform after one press.
                bool Act = !listGameObjects[0].activeSelf;
                foreach (var obj in listGameObjects)
                {
                    GeneralPrefs.SetObjActive(obj, Act);
                }
                // Runs Awake again to refresh the tint. Without a UIWidget the toggling still
                // happens and only the tint is skipped.
                Awake();
            }
        }
    }
}
