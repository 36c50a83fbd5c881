/*
 * Pulls four line transforms from Pool_table once on Awake and keeps them hidden. Awake calls
 * OnDisable directly, so the same reset runs at startup and whenever the component is disabled.
 */
using UnityEngine;
using GameCore.Data;
using GameCore.Common;


namespace GameCore.UI.Fight
{
    public class UIReward_v3_Tournament : MonoBehaviour
    {
        public FENNOVO_pool_manager Pool_table;
		
        public Transform Tr_me;
        public Transform Tr_win;
        public Transform Tr_lose;
		
        public Color C_plus;
        public Color C_minus;

        TestUnloadTextures.ManikenClass Maniken_class; 

        /// <summary>
        /// Fixed at four entries that Awake fills from the pool, so the null check in OnDisable
        /// matters only if Get_Item hands back null.
        /// </summary>
        Transform[] Tr_other_lines = new Transform[4];

        void OnDisable()
        {
            for(int i = 0; i < Tr_other_lines.Length; i++)
            {
                if(Tr_other_lines[i] != null)
                {
                    Tr_other_lines[i].gameObject.SetActive(false);
                }
            }
            Tr_me.gameObject.SetActive(false);

            // Slots 70 through 74 are released through TUT_Mnaiken on every disable, including the
            // call made from Awake.
            for(int i = 0; i < 5; i++)
            {
                ActionManager.Instance.State.TUT_Mnaiken.UnLoadManiken(70 + i);
            }
        }

        void Awake()
        {
            for(int i = 0; i < Tr_other_lines.Length; i++)
            {
                Tr_other_lines[i] = Pool_table.Get_Item();
            }
            OnDisable();
        }
    }
}
