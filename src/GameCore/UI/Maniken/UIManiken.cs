/*
 * Shows armor on a sprite-based mannequin: each body part is a SpriteRenderer, and item ids from
 * UIArmorData decide which sprite and local position each part gets. Awake calls Init, which loads
 * the data for Gender once. Wear records which bundle each part now uses, queues pieces per bundle
 * in armor_at_load and asks MemoryManager to load that bundle with WearCallback. WearCallback
 * applies the queued pieces, then DropUnusedBundles unloads any loaded bundle that no part still
 * refers to. PullOffItem and PullOffSlot only hide renderers and leave the bundle bookkeeping
 * unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameCore.Tools.Memory;
using GameCore.Tools;

namespace GameCore.UI.Maniken
{
    public class UIManiken: MonoBehaviour
    {

		/// <summary>
		/// Passed to UIArmorData.Init; only "man" and "woman" produce data.
		/// </summary>
		public string Gender;
        public SpriteRenderer chest_armor;
        public SpriteRenderer helm_armor;
        public SpriteRenderer helm_bottom_armor;
        public SpriteRenderer sholderL_armor;
        public SpriteRenderer armL_armor;
        public SpriteRenderer elbowL_armor;
        public SpriteRenderer handL_armor;
        public SpriteRenderer sholderR_armor;
        public SpriteRenderer armR_armor;
        public SpriteRenderer elbowR_armor;
        public SpriteRenderer handR_armor;
		public SpriteRenderer hip_armor;
        public SpriteRenderer legL_armor;
        public SpriteRenderer legR_armor;
        public SpriteRenderer kneelL_armor;
        public SpriteRenderer kneelR_armor;
        public SpriteRenderer footL_armor;
        public SpriteRenderer footR_armor;
		public SpriteRenderer weapon_top_armor;
        public SpriteRenderer weapon_bottom_armor;
        public SpriteRenderer weapon_body_armor;
		public SpriteRenderer offhand_top;
        public SpriteRenderer offhand_bottom;

        public Animator anim;

        private UIArmorData data;

        /// <summary>
        /// Pieces waiting for their bundle, keyed by bundle path; the entry is removed once
        /// WearCallback has applied it.
        /// </summary>
        private Dictionary<String, List<UIArmorData.ArmorPeaceData>> armor_at_load = new Dictionary<String, List<UIArmorData.ArmorPeaceData>>();
        /// <summary>
        /// part_id to the bundle of the piece last worn on that part, or null for a piece without
        /// one. DropUnusedBundles keeps a bundle loaded while any part maps to it.
        /// </summary>
        private Dictionary<String, String> bundle_usage = new Dictionary<String, String>();
        /// <summary>
        /// Bundles reported through WearCallback that have not been unloaded yet.
        /// </summary>
        private List<String> bundle_loaded = new List<String>();


        void Awake()
        {
            Init();
        }

        /// <summary>
        /// Needs Init to have run; an id not in the data does nothing. part_id is used as a
        /// dictionary key, so it must not be null.
        /// </summary>
        public void Wear(int id)
        {
            if (data.data.ContainsKey(id))
            {
                foreach (var x in data.data[id])
                {
                    bundle_usage[x.part_id] = x.bundle_url;
                    if (x.bundle_url == null)
                    {
                        var wornSprite = FindSpriteByPartId(x.part_id);
                        if (wornSprite != null && wornSprite.gameObject.activeSelf)
                            wornSprite.gameObject.SetActive(false);
                        // This piece has no bundle to load, so the loop moves on to the next piece.
                        continue;
                    }
                    // Pieces for the same bundle accumulate in one list, while LoadBundle is
                    // called once per piece rather than once per bundle.
                    if (!armor_at_load.ContainsKey(x.bundle_url))
                        armor_at_load[x.bundle_url] = new List<UIArmorData.ArmorPeaceData>();

                    armor_at_load[x.bundle_url].Add(x);
                    MemoryManager.LoadBundle(x.bundle_url, WearCallback);
                }
            }
        }

        private void WearCallback(String bundle_name)
        {
            // A callback for a bundle with no queued pieces only records it as loaded; unloading
            // runs only after queued pieces were applied.
            if (!bundle_loaded.Contains(bundle_name))
                bundle_loaded.Add(bundle_name);
            if (armor_at_load.ContainsKey(bundle_name))
            {
                Sprite[] spriteList = MemoryManager.LoadAllAssets<Sprite>(bundle_name);
                foreach (var x in armor_at_load[bundle_name])
                {
                    var wornSprite = FindSpriteByPartId(x.part_id);

                    if (wornSprite != null)
                    {
                        // If the bundle has no sprite with the piece's name, the renderer gets a
                        // null sprite but is still shown. Part ids with no renderer are skipped.
                        wornSprite.sprite = x.FindSprite(spriteList);
                        wornSprite.transform.localPosition = x.pos;
                        if (!wornSprite.gameObject.activeSelf)
                            wornSprite.gameObject.SetActive(true);
                    }
                }
                armor_at_load.Remove(bundle_name);

                DropUnusedBundles();
            }
        }

        /// <summary>
        /// Collects names first and removes them afterwards, because a List cannot be modified
        /// while foreach is enumerating it.
        /// </summary>
        private void DropUnusedBundles()
        {
            List<String> unload_list = new List<String>();
            foreach (String bundle in bundle_loaded)
                if (!bundle_usage.ContainsValue(bundle))
                {
                    MemoryManager.UnloadBundle(bundle);
                    unload_list.Add(bundle);
                }
            foreach (String bundle in unload_list)
                bundle_loaded.Remove(bundle);
        }

        /// <summary>
        /// The body runs only while data is null, so every call after the first, including the one
        /// from Awake, does nothing.
        /// </summary>
        public void Init()
        {
            if (data == null)
            {
                Debug.Log("Init start");

                data = new UIArmorData();
                data.Init(Gender);
                Debug.Log("Init finish");

            }
        }

        /// <summary>
        /// Hides every renderer the item covers but keeps bundle_usage as it is, so the item's
        /// bundle stays loaded.
        /// </summary>
        public void PullOffItem(int id)
        {
            if (data.data.ContainsKey(id))
            {
                foreach (var x in data.data[id])
                {
                    var wornSprite = FindSpriteByPartId(x.part_id);
                    if (wornSprite != null && wornSprite.gameObject.activeSelf)
                        wornSprite.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Hides a fixed group of renderers for each slot 0 to 7, e.g. slot 2 hides the chest
        /// together with both arm and elbow pieces; other ids do nothing. Like PullOffItem, it
        /// leaves bundle_usage unchanged.
        /// </summary>
        public void PullOffSlot(int id)
        {
            switch (id)
            {
                case 0:			// Шлем
                    SpriteDisable(helm_armor);
                    SpriteDisable(helm_bottom_armor);
                    break;
                case 1:			// Наплечник
                    SpriteDisable(sholderL_armor);
                    SpriteDisable(sholderR_armor);
                    break;
                case 2:			// Торс
                    SpriteDisable(chest_armor);
                    SpriteDisable(armL_armor);
                    SpriteDisable(elbowL_armor);
                    SpriteDisable(armR_armor);
                    SpriteDisable(elbowR_armor);
                    break;
                case 3:			// Руки
                    SpriteDisable(handL_armor);
                    SpriteDisable(handR_armor);
                    break;
                case 4:			// Таз
                    SpriteDisable(hip_armor);
                    SpriteDisable(legL_armor);
                    SpriteDisable(legR_armor);
                    SpriteDisable(kneelL_armor);
                    SpriteDisable(kneelR_armor);
                    break;
                case 5:			// Ноги
                    SpriteDisable(footL_armor);
                    SpriteDisable(footR_armor);
                    break;
                case 6:			// Оружие
                    SpriteDisable(weapon_top_armor);
                    SpriteDisable(weapon_bottom_armor);
                    SpriteDisable(weapon_body_armor);
                    break;
                case 7:			// Вторая рука
                    SpriteDisable(offhand_top);
                    SpriteDisable(offhand_bottom);
                    break;
            }
        }
        private void SpriteDisable(SpriteRenderer sprite)
        {
            if (sprite != null && sprite.gameObject.activeSelf)
                sprite.gameObject.SetActive(false);
        }

        /// <summary>
        /// Maps the part_id strings used in the data to renderer fields, case-sensitive; unknown or
        /// null ids return null.
        /// </summary>
        private SpriteRenderer FindSpriteByPartId(String part_id)
        {
            switch (part_id)
            {
                case "chest": return chest_armor;
                case "helm": return helm_armor;
                case "helm_bottom": return helm_bottom_armor;
                case "hip": return hip_armor;
                case "sholderL": return sholderL_armor;
                case "sholderR": return sholderR_armor;
                case "armL": return armL_armor;
                case "armR": return armR_armor;
                case "elbowL": return elbowL_armor;
                case "elbowR": return elbowR_armor;
                case "handL": return handL_armor;
                case "handR": return handR_armor;
                case "legL": return legL_armor;
                case "legR": return legR_armor;
                case "kneelL": return kneelL_armor;
                case "kneelR": return kneelR_armor;
                case "footL": return footL_armor;
                case "footR": return footR_armor;
                case "weaponTop": return weapon_top_armor;
                case "weaponBottom": return weapon_bottom_armor;
                case "weaponBody": return weapon_body_armor;
                case "offhandTop": return offhand_top;
                case "offhandBottom": return offhand_bottom;
            }
            return null;
        }

        /// <summary>
        /// Plays the Animator state by name; does nothing when no Animator is assigned.
        /// </summary>
        public void SetClip(String name)
        {
            if (anim != null)
            {
                anim.Play(name);
            }
        }
        /// <summary>
        /// Plays the "idle" state through SetClip; OnSetIdle_2 does the same for "idle2".
        /// </summary>
        public void OnSetIdle_1()
        {
            SetClip("idle");
        }
        public void OnSetIdle_2()
        {
            SetClip("idle2");
        }

    }

}
