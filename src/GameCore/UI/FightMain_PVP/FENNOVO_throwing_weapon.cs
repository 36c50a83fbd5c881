/*
 * Keeps a static registry of weapon objects whose anchor transform can be moved under another
 * parent, and tears them all down together. Awake records the anchor's original parent and local
 * position and scale, then registers the instance. SetWeaponAnchor forces that step before
 * reparenting. Reset unregisters the instance and destroys both the anchor and the object, whether
 * it is called directly, from ResetAll or on disable.
 */
using UnityEngine;
using System; 
using System.Collections.Generic;  
 
				
namespace GameCore.UI.FightMain_PVP
{ 
    public class FENNOVO_throwing_weapon : MonoBehaviour
    {
        public static List<FENNOVO_throwing_weapon> L_instance = new List<FENNOVO_throwing_weapon>();

        public Transform WeaponAnchor;
        public Transform Tr_pool;

        private Transform WeaponAnchor_parent;
        private Vector3 V3_pos, V3_scale;
        private bool is_awaked;


        public static void ResetAll()
        {
            // Live entries are copied first because Reset removes itself from L_instance, and
            // changing that list inside the foreach would throw.
            List<FENNOVO_throwing_weapon> l_reset = new List<FENNOVO_throwing_weapon>();

            foreach (var instance in L_instance)
            {
                if (instance != null) l_reset.Add(instance); 
            } 

            L_instance.Clear();

            foreach (var instance in l_reset)
            {
                instance.Reset();
            }
        }
    

        void Awake()
        { 
            // The guard lets SetWeaponAnchor run this before Unity does without recording or
            // registering twice.
            if (is_awaked) return;
            is_awaked = true;

            WeaponAnchor_parent = WeaponAnchor.parent; 
            V3_pos = WeaponAnchor.localPosition;
            V3_scale = WeaponAnchor.localScale;

            L_instance.Add(this);
        }

        public void Reset()
        {
            if (L_instance.Contains(this))
                L_instance.Remove(this); 
            
            if(WeaponAnchor!=null) Destroy(WeaponAnchor.gameObject);
            if (gameObject!=null) Destroy(gameObject); 
        }

        public void SetWeaponAnchor(Transform anch)
        { 
            Awake();
            WeaponAnchor.parent = anch;
        }

        void OnDisable()
        {
            Reset();
        }
       

       
     
     
    }

 
				
} //end of namespaces
