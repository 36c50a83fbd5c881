/*
 * Lets a UI object borrow a pooled mini model from ManikenHost under an integer id, place it under
 * itself and give it back later. It tracks one borrowed model and that model's id. Link returns
 * the previous model before it takes a new one, and Unlink clears both the model and the id.
 */
namespace GameCore.UI.Maniken
{
    using System.Runtime.CompilerServices;

    using UnityEngine;

    /// <summary>
    /// Позволяет динамически брать манекенов из пула по идентефикатору.
    /// Соответственно и возвращать их в пул.
    /// Только для мини-манекенов.
    /// </summary>
    public class ManikenDynamicLink : MonoBehaviour
    {
        private UIManikenMasterNGUI maniken;
        /// <summary>
        /// -1 means no model is linked, and Unlink sets it back to -1.
        /// </summary>
        private int current_id = -1;

        #region Public

        public void WearAvatar(string url)
        {
            if (maniken != null)
            {
                maniken.WearAvatarMini(url);
            }
        }

        public void Link(int id)
        {
            Debug.Log("Link : id = " + id);

            // Проверка, что уже подключен этот же манекен.
            if (maniken != null && current_id == id)
            {
                // Linking the same id again keeps the current model and does not send it back to
                // the pool.
                return;
            }

            // Возвращаем текущий манекен.
            if (maniken != null)
            {
                Debug.Log("ManikenDynamicLink.Link: return current maniken");
                ManikenHost.ReturnDynamicMini(current_id);
            }

            maniken = ManikenHost.GetDymanicMini(id);
            current_id = id;

            // Подключаем к текущему GameObject.
            maniken.transform.parent = this.gameObject.transform;
            maniken.transform.localPosition = Vector3.zero;
            maniken.transform.localRotation = Quaternion.identity; ;
            // The scale is 35, the same scale ManikenLink uses for the models it attaches.
            maniken.transform.localScale = Vector3.one * 35;
            if (!maniken.gameObject.activeSelf)
                maniken.gameObject.SetActive(true);
        }

        public void Unlink()
        {
            if (maniken != null)
            {
                ManikenHost.ReturnDynamicMini(current_id);
                maniken = null;
                current_id = -1;
            }
        }

        /// <summary>
        /// Returns every dynamic model in the host, not just this link's. This link's maniken and
        /// current_id fields are left as they are.
        /// </summary>
        public void UnlinkAll()
        {
            ManikenHost.ReturnAllDynamicMini();
        }

        public static void UnlinkAllStatic()
        {
            ManikenHost.ReturnAllDynamicMini();
        }

        #endregion
    }
}
