/*
 * On disable, unloads the scene named after this GameObject through StateMachine.TBSL and removes
 * this component. This is skipped when Delete_on_disable is off or when the name exactly matches
 * an entry in the static L_not_delete list, which all instances share.
 */
using System.Collections.Generic;
using UnityEngine;

public class FENNOVO_destroy_on_deactivation : MonoBehaviour {
    public static List<string> L_not_delete = new List<string>();
    public bool Delete_on_disable = true;

    void OnDisable()
    {
        foreach (string str in L_not_delete)
        {
            if (gameObject.name.Equals (str))
            {
                GameCore.Tools.Log.Write("NOT DISABLE : {0}", str);
                return;
            }
            
        }
        if (Delete_on_disable)
        {
            Debug.Log ("Upload Scene: " + gameObject.name);
            GameCore.Common.StateMachine.TBSL.UnLoadScene(gameObject.name);
            Destroy (this);
        }
    }
}
