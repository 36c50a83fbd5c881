/*
 * Every two seconds, shows obj only while server_api contains a fixed substring. Frames in between
 * do nothing.
 */
using UnityEngine;

using GameCore.Data;

public class BattleServerWarning : MonoBehaviour
{
    public GameObject obj;

    private float timeToUpdate = 2f;

	void Update ()
    {
        if (timeToUpdate > 0)
        {
            timeToUpdate -= Time.deltaTime;
            return;
        }

        timeToUpdate = 2f;

        GeneralPrefs.SetObjActive(obj, AppplicationData.server_api.Contains("imrush"));
	}
}
