/*
 * Attaches a shared model from ManikenHost to this object when needed and passes avatar requests
 * on to it. A mini_id of 0 picks the main model, and any other value picks that numbered mini
 * model. Link gets the model on every call but only reparents it when it sits somewhere else.
 * url_current skips repeated requests for the same URL until the model is reparented again.
 */
namespace GameCore.UI.Maniken
{
    using System;
    using System.Runtime.CompilerServices;

    using UnityEngine;

    public class ManikenLink : MonoBehaviour
    {
        public int mini_id = 0;
        [NonSerialized]
        public UIManikenMasterNGUI maniken;
        private string url_current = null;
        private Vector3 scale_vector = Vector3.one * 35f;

        public void Link()
        {
            // WearAvatar and IsFullyLoaded also call Link, so both take the model back if another
            // holder has it.
            this.maniken = this.mini_id == 0 ? ManikenHost.GetManiken() : ManikenHost.GetMini(this.mini_id);

            if (this.maniken != null && this.maniken.transform.parent != this.gameObject.transform)
            {
                this.maniken.transform.parent = this.gameObject.transform;
                this.maniken.transform.localPosition = Vector3.zero;
                this.maniken.transform.localRotation = Quaternion.identity;
                this.maniken.transform.localScale = this.scale_vector;
                // Cleared because the model may have worn a different avatar while another object
                // held it, and the next WearAvatar must not be skipped.
                this.url_current = null;

                if (!this.maniken.gameObject.activeSelf)
                    this.maniken.gameObject.SetActive(true);
            }
        }

        public void UnLink()
        {
            // The host moves the model back without checking who holds it, which is why OnDestroy
            // checks the parent first.
            if (this.mini_id == 0)
            {
                ManikenHost.ReturnManiken();
            }
            else
            {
                ManikenHost.ReturnMini(this.mini_id);
            }
        }

        public void WearAvatar(string url)
        {
            this.Link();
            if (this.maniken == null)
                return;

            if (this.url_current == url)
            {
                GameCore.Tools.Log.Write("WearAvatar Skipped : {0}", url);
                return;
            }

            this.url_current = url;

            if (this.mini_id == 0)
            {
                GameCore.Tools.Log.Write("[{0}] WearAwatar : {1}", Time.renderedFrameCount, url);
                this.maniken.WearAvatar(url);
            }
            else
            {
                GameCore.Tools.Log.Write("[{0}] WearAwatarMini : {1}", Time.renderedFrameCount, url);
                this.maniken.WearAvatarMini(url);
            }
        }

        public bool IsFullyLoaded
        {
            get
            {
                this.Link();
                if (this.maniken != null)
                {
                    return this.maniken.IsFullyLoaded;
                }
                // With no host, or a mini_id outside the mini array, there is no model to wait
                // for, so the property reports loaded.
                return true;
            }
        }

        /// <summary>
        /// Hands the model back to the host when this object is destroyed while still holding it.
        /// </summary>
        void OnDestroy()
        {
            if (this.maniken == null || this.maniken.transform.parent == this.gameObject.transform)
                this.UnLink();
        }
    }
}
