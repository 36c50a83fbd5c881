// Stand-in for Unity's UnityEngine.Component, Behaviour and MonoBehaviour (engine not rebuilt): a part of a
// GameObject; a Behaviour can be enabled or disabled (OnEnable / OnDisable); a MonoBehaviour receives
// the messages that Engine finds on it by name, and runs coroutines and Invoke calls through Engine.
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject attachedGameObject;

        public GameObject gameObject => attachedGameObject;

        public Transform transform => attachedGameObject?.transformComponent;

        internal override string GetName() => attachedGameObject != null ? attachedGameObject.name : "";

        internal override void SetName(string value)
        {
            if (attachedGameObject != null)
                attachedGameObject.name = value;
        }

        public T GetComponent<T>() => attachedGameObject.GetComponent<T>();

        public T[] GetComponents<T>() => attachedGameObject.GetComponents<T>();

        public T GetComponentInChildren<T>() => attachedGameObject.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>() => attachedGameObject.GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => attachedGameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value)
                    return;
                enabledFlag = value;
                if (this is MonoBehaviour mb && !destroyed)
                    Engine.Refresh(mb);
            }
        }

        public bool isActiveAndEnabled => enabledFlag && !destroyed && attachedGameObject != null && attachedGameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        // Lifecycle state kept by Engine.
        internal bool awoken;
        internal bool enableCalled;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopAllCoroutines() => Engine.StopCoroutines(this);

        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time);

        public void CancelInvoke() => Engine.CancelInvoke(this, null);

        public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);
    }
}
