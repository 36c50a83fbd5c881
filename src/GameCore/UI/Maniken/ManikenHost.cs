/*
 * Holds the avatar models that UI screens share: one main model, a fixed array of mini models
 * numbered from 1, and a pool of mini models that are created when needed and lent out by integer
 * id. The host sets itself as the single instance in Awake and turns off its own GameObject. Until
 * Awake has run, every static accessor does nothing or returns null. A returned model is moved
 * back under the host, so it stays hidden while the host is inactive.
 */
namespace GameCore.UI.Maniken
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    using UnityEngine;

    public class ManikenHost : MonoBehaviour
    {
        public UIManikenMasterNGUI maniken;
        public UIManikenMasterNGUI[] maniken_mini;

        public UIManikenMasterNGUI maniken_mini_dynamic;
        /// <summary>
        /// Models that are lent out, keyed by the id the caller asked for. A model is never in this
        /// map and the pool at the same time.
        /// </summary>
        private Dictionary<int, UIManikenMasterNGUI> maniken_list_used = new Dictionary<int, UIManikenMasterNGUI>();
        private List<UIManikenMasterNGUI> maniken_list_pool = new List<UIManikenMasterNGUI>();

        public static UIManikenMasterNGUI GetManiken()
        {
            if (instance != null)
            {
                return instance.maniken;
            }
            return null;
        }

        public static void ReturnManiken()
        {
            if (instance != null)
            {
                // This only moves the model. Unlike the dynamic returns, it does not deactivate
                // the model.
                instance.maniken.transform.parent = instance.transform;
            }
        }

        public static UIManikenMasterNGUI GetMini(int i)
        {
            // Ids start at 1. With three minis, ids 1 to 3 map to indexes 0 to 2, and id 0 or 4
            // returns null.
            if (instance != null && i >= 1 && i < instance.maniken_mini.Length + 1)
            {
                return instance.maniken_mini[i - 1];
            }
            return null;
        }

        public static void ReturnMini(int i)
        {
            if (instance != null && i >= 1 && i < instance.maniken_mini.Length + 1)
            {
                instance.maniken_mini[i - 1].transform.parent = instance.transform;
            }
        }

        public static UIManikenMasterNGUI GetDymanicMini(int id)
        {
            if (instance != null)
            {
                //проверяем есть ли манекен в списке используемых.
                if (instance.maniken_list_used.ContainsKey(id))
                {
                    // Asking again for an id that is already lent returns the same model, so two
                    // callers that use one id share that model.
                    return instance.maniken_list_used[id];
                }

                // проверяем есть ли свободные манекены.
                if (instance.maniken_list_pool.Count > 0)
                {
                    // Takes the model at the front of the pool. Returned models are added at the
                    // back, so the model returned earliest is reused first.
                    UIManikenMasterNGUI result = instance.maniken_list_pool[0];
                    instance.maniken_list_pool.RemoveAt(0);
                    instance.maniken_list_used.Add(id, result);
                    return result;
                }

                // инстанцируем манекен.
                GameObject _new = NGUITools.AddChild(instance.gameObject, instance.maniken_mini_dynamic.gameObject);
                UIManikenMasterNGUI script = _new.GetComponent<UIManikenMasterNGUI>();
                instance.maniken_list_used.Add(id, script);
                return script;
            }
            return null;
        }

        public static void ReturnDynamicMini(int id)
        {
            if (instance != null && instance.maniken_list_used.ContainsKey(id))
            {
                // возвращаем манкен в пулл.
                instance.maniken_list_used[id].transform.parent = instance.transform;
                if (instance.maniken_list_used[id].gameObject.activeSelf)
                    instance.maniken_list_used[id].gameObject.SetActive(false);
                instance.maniken_list_pool.Add(instance.maniken_list_used[id]);
                instance.maniken_list_used.Remove(id);
            }
        }

        public static void ReturnAllDynamicMini()
        {
            if (instance != null)
            {
                // Every lent model goes back to the pool. The map is cleared once after the loop
                // and not key by key.
                foreach (int key in instance.maniken_list_used.Keys)
                {
                    instance.maniken_list_pool.Add(instance.maniken_list_used[key]);
                    instance.maniken_list_used[key].transform.parent = instance.transform;
                    if (instance.maniken_list_used[key].gameObject.activeSelf)
                        instance.maniken_list_used[key].gameObject.SetActive(false);
                }
                instance.maniken_list_used.Clear();
            }
        }
        void Awake()
        {
            // If more than one host wakes, the last one to run Awake becomes the instance.
            instance = this;
            instance.gameObject.SetActive(false);
        }
        private static ManikenHost instance = null;

    }
}
