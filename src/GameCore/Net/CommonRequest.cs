/*
 * Unity component that runs any caller-built request coroutine on itself, so the coroutine's
 * lifetime is bound to this object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace GameCore.Net
{
    public class CommonRequest : MonoBehaviour
    {
        #region public functions

        public void Send(IEnumerator processor)
        {
            StartCoroutine(processor);
        }

        #endregion
    }
}
