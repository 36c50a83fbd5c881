/*
 * Spawns animated loot drops for experience, silver and items as children of this object and
 * passes them the layout points they fly between. Each Add method builds one drop through
 * GenerateLootObject, which picks its sprites by type, and then calls Play so the drop runs its
 * own flight and collect sequence. Enabling the object clears old drops. ForceCollect makes every
 * remaining drop collect itself after a short random delay.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using GameCore.Tools.Memory;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.UI.Fight
{
    public class UILoot : MonoBehaviour
    {
        public Sprite sprExp;
        public Sprite sprSilver;

        /// <summary>
        /// Each drop is a child created from this prefab and must carry a UILootItem component.
        /// </summary>
        public GameObject loot_prefab;
        public Vector3 floor_level;//-360
        public Vector3 buttons_area;//-100 100

        List<GameObject> loot_pool;
        public Vector3 pos_avatar;

        float max_x_speed;

        /// <summary>
        /// The value is set before Play, and the drop's coroutine reads it later to show the
        /// floating amount.
        /// </summary>
        public void AddExpLoot(int val)
        {
            GameObject item = GenerateLootObject("exp",0);

            item.GetComponent<UILootItem>().rewardValue = val;

            item.GetComponent<UILootItem>().Play(floor_level, pos_avatar, buttons_area);
        }

        public void AddSilverLoot(int val)
        {
            GameObject item = GenerateLootObject("silver",0);

            item.GetComponent<UILootItem>().rewardValue = val;

            item.GetComponent<UILootItem>().Play(floor_level, pos_avatar, buttons_area);
        }

        /// <summary>
        /// Item drops get no reward value, so they show no floating amount when collected.
        /// </summary>
        public void AddItemLoot(int id)
        {
            GameObject item = GenerateLootObject("item",id);
            item.GetComponent<UILootItem>().Play(floor_level,pos_avatar,buttons_area);
        }

        /// <summary>
        /// Always removes child 0 and caps the loop at 20 passes, so any children beyond 20 stay in
        /// place.
        /// </summary>
        public void ClearLoot()
        {
            for (int i = 20; i > 0 && gameObject.transform.childCount > 0; i--)
            {
                NGUITools.Destroy(gameObject.transform.GetChild(0).gameObject);
            }

            // Forgets the waiting item drop so a new item does not trigger a click on a destroyed
            // one.
            LastItem = null;
        }

        void OnEnable()
        {
            ClearLoot();
        }

        /// <summary>
        /// These values replace whatever the inspector holds. With them, drops land at y = -360
        /// with x in -280..-100 or 100..280, and the gap -100..100 stays clear.
        /// </summary>
        void Awake()
        {
            floor_level = new Vector3(280, -360, 0);
            pos_avatar = new Vector3(-265, -550, 0);
            buttons_area = new Vector3(-100, 100, 0);
        }

        void Update()
        {

        }

        /// <summary>
        /// Creates the drop and sets up its sprites by type. If the prefab lacks a UILootItem or an
        /// icon, the object is returned unconfigured.
        /// </summary>
        GameObject GenerateLootObject(string loot_type,int item_id)
        {
            GameObject item = NGUITools.AddChild(gameObject,loot_prefab);

            UILootItem L = item.GetComponent<UILootItem>();

            if (L != null && L.icon != null)
            {
                switch(loot_type)
                {
                    case "exp":
                        L.icon.sprite2D = sprExp;
                        // Sizes the icon to the sprite's own pixel rectangle.
                        L.icon.width = (int)L.icon.sprite2D.rect.width;
                        L.icon.height = (int)L.icon.sprite2D.rect.height;
                        if(L.border.gameObject.activeSelf)
                        {
                            L.border.gameObject.SetActive(false);
                        }
                        // An empty item sprite marks the drop as a currency drop; UILootItem tests
                        // it to choose the sound and whether to reveal an item.
                        L.item.sprite2D = null;
                        break;
                    case "silver":
                        L.icon.sprite2D = sprSilver;
                        L.icon.width = (int)L.icon.sprite2D.rect.width;
                        L.icon.height = (int)L.icon.sprite2D.rect.height;
                        if (L.border.gameObject.activeSelf)
                        {
                            L.border.gameObject.SetActive(false);
                        }
                        L.item.sprite2D = null;
                        break;
                    case "item":
                        Debug.Log("НАГРАДА НА АРЕНЕ с ID: " + item_id);

                        L.icon.sprite2D = IconCollection.GetCommonSprite(IconCollection.CommonSprite.item);
                        L.icon.gameObject.transform.localScale = Vector3.one * 1.5f;

                        // Fills the drop's item sprite from the armor icon pool for this id.
                        ActionManager.Instance.GetComponent<FENNOVO_Armor_icons_pool>().Get_armor_icon_color(L.item, item_id, 0, true);

                        if (L.border.gameObject.activeSelf)
                        {
                            L.border.gameObject.SetActive(false);
                        }

                        // Only one item drop waits at a time, because a new item makes the
                        // previous one collect itself.
                        if(LastItem != null)
                        {
                            LastItem.OnClick();
                        }

                        LastItem = L;

                        break;
                    default:
                        // An unknown type clears the icon, so the drop later shows no floating
                        // amount.
                        L.icon = null;
                        break;
                }
            }

            return item;
        }

        UILootItem LastItem = null;

        public void ForceCollect()
        {
            // Each drop gets its own delay between 0.15 and 0.5 s, so they are collected one after
            // another rather than all at once.
            Array.ForEach(base.GetComponentsInChildren<UILootItem>(),x=>x.OnClickWithDelay(0.15f + Random.value*0.35f));
        }
    }
}
