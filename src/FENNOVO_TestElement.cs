/*
 * Writes one piece of device locale data, picked by T, into the UILabel on the first child when
 * the object wakes. The choices are language, region, currency code or currency symbol. Any
 * exception is shown on screen and in the NGUI debug log rather than thrown.
 */
using System;
using UnityEngine;
using GameCore;
using GameCore.Data;
using GameCore.Tools;

/// <summary>
/// Инструмент для тестов
/// </summary>
public class FENNOVO_TestElement : MonoBehaviour
{
    public enum Type { Type1, Type2, Type3, Type4, TypeSimRegion }
    public Type T;

    void Awake ()
    {
        try
        {
            switch (T)
            {
                // A missing first child or UILabel throws, and the exception is handled by the
                // catch below.
                case Type.Type1: transform.GetChild(0).GetComponent<UILabel>().text = PreciseLocale.GetLanguage().ToString(); break;
                case Type.Type2: transform.GetChild(0).GetComponent<UILabel>().text = PreciseLocale.GetRegion().ToString(); break;
                case Type.Type3: transform.GetChild(0).GetComponent<UILabel>().text = PreciseLocale.GetCurrencyCode().ToString(); break;
                case Type.Type4: transform.GetChild(0).GetComponent<UILabel>().text = PreciseLocale.GetCurrencySymbol().ToString(); break;

                // TypeSimRegion leaves the label text as it is.
                case Type.TypeSimRegion: 
                    break;
            }
        }
        catch (Exception ex)
        {
            Log.WriteToScreen("FENNOVO_Test EXCEPTION = " + ex.Message);
            NGUIDebug.Log(ex.Message);
        }
    }
}
