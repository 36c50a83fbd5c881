/*
 * Lists one button row per gold/silver price pair. Set rebuilds the rows, and clicking a row
 * passes that row's silver amount to GoldBySilverRequest. The back button asks for the gold
 * product list again. Layout runs once in Set and once more on the following Update.
 */
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.Tools;
using GameCore.UI.Common;
using System.Collections.Generic;
using UnityEngine;


namespace GameCore.UI.GoldBySilver
{
    public class UIGoldBySilver : MonoBehaviour, UIRootNode
    {
        public class PanelData
        {
            public List<PanelData_Price> price;
        }

        public class PanelData_Price
        {
            public int gold;
            public int silver;
        }

        public GameObject List;
        public GameObject List_element;
        bool IsNeedReposition = false;
        public UIButton Button_back_to_gold;

        PanelData panel_data;

        public void Set(PanelData data)
        {

            // Destroy takes effect at the end of the frame, so the old rows are still under List
            // during the Reposition below. IsNeedReposition repeats the layout on the next Update,
            // once they are gone.
            foreach (Transform child in List.transform)
            {
                GameObject.Destroy(child.gameObject);
            }

            // A null price list leaves the panel empty.
            if (data.price != null)
            {
                foreach (PanelData_Price p in data.price)
                {
                    GameObject li = (GameObject)GameObject.Instantiate(List_element);
                    li.transform.parent = List.transform;
                    li.transform.localScale = new Vector3(1, 1, 1);
                    li.transform.localPosition = new Vector3(0, 0, 0);
                    li.transform.Find("Label").GetComponent<UILabel>().text = "Купить " + p.silver.ToString() + " серебра";
                    li.transform.Find("Label2").GetComponent<UILabel>().text = "за " + p.gold.ToString() + " золота";

                    // Copied to a local so each click handler keeps its own row's amount.
                    int silver = p.silver;
                    EventDelegate.Add(li.GetComponent<UIButton>().onClick, () => { SilverBuy(silver); });
                }
            
                List.GetComponent<UITable>().Reposition();
                // Requires List's parent to carry a UIScrollView.
                List.transform.parent.GetComponent<UIScrollView>().ResetPosition();
                IsNeedReposition = true;
            }


            panel_data = data;

        }

        void Start()
        {
            // Registered once in Start, so repeated Set calls do not stack back-button handlers.
            EventDelegate.Add(Button_back_to_gold.onClick, () => { ActionManager.RequestAdd(() => { ActionManager.Request<GameCore.Net.Gold.GoldProductList>().Send(); }); });
        }
        
      
        
        void Update () 
        { 
            if (IsNeedReposition)
            {
                List.GetComponent<UITable>().Reposition();
                List.transform.parent.GetComponent<UIScrollView>().ResetPosition();
                IsNeedReposition = false;
            }
        }

        private void SilverBuy(int silver)
        {
            ActionManager.RequestAdd(() => { ActionManager.Request<GoldBySilverRequest>().SendGoldBySilverBuy(silver); });
        }
        
        
    }
}
