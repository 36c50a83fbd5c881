// Stand-in for Unity's UnityEngine.GameObject (engine not rebuilt): a named object with a Transform and
// a list of components, activeSelf / activeInHierarchy with the Awake / OnEnable / OnDisable lifecycle
// run by Engine, component look-up (also in children), and Find by name among active objects.
// A placeholder (see Engine.FillPlaceholders) supplies a component that it lacks when asked for one.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly Transform transformComponent;
        internal bool activeSelfFlag = true;
        // A blank object that stands for what a prefab or scene would have wired.
        internal bool isPlaceholder;
        internal int placeholderDepth;
        // A loaded prefab: it is not in the scene, so its components get no messages.
        internal bool isAsset;
        string objectName;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            objectName = name ?? "";
            transformComponent = new Transform();
            transformComponent.attachedGameObject = this;
            components.Add(transformComponent);
            Engine.Register(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components)
                AddComponent(t);
        }

        internal override string GetName() => objectName;

        internal override void SetName(string value) => objectName = value ?? "";

        public Transform transform => transformComponent;

        public GameObject gameObject => this;

        public int layer { get; set; }

        public bool activeSelf => activeSelfFlag;

        // Active itself and through every parent (also for a prefab that is not in the scene).
        internal bool ActiveChain
        {
            get
            {
                for (Transform t = transformComponent; t != null; t = t.parentTransform)
                {
                    if (!t.attachedGameObject.activeSelfFlag)
                        return false;
                }
                return true;
            }
        }

        internal bool InScene => !transformComponent.RootTransform.attachedGameObject.isAsset && !destroyed;

        public bool activeInHierarchy => ActiveChain && InScene;

        public void SetActive(bool value)
        {
            if (destroyed || activeSelfFlag == value)
                return;
            activeSelfFlag = value;
            Engine.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type) => Engine.AddComponent(this, type, null);

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found)
                    return found;
            }
            if (isPlaceholder && Engine.Supply(this, typeof(T)) is T supplied)
                return supplied;
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components)
            {
                if (c is T found)
                    list.Add(found);
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            var list = new List<T>();
            Collect(transformComponent, false, list, true);
            if (list.Count > 0)
                return list[0];
            if (isPlaceholder && Engine.Supply(this, typeof(T)) is T supplied)
                return supplied;
            return default(T);
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(transformComponent, includeInactive, list, false);
            return list.ToArray();
        }

        // Depth first, the object itself first; inactive objects only when asked.
        static void Collect<T>(Transform t, bool includeInactive, List<T> list, bool firstOnly)
        {
            GameObject go = t.attachedGameObject;
            if (!includeInactive && !go.ActiveChain)
                return;
            foreach (Component c in go.components)
            {
                if (c is T found)
                {
                    list.Add(found);
                    if (firstOnly)
                        return;
                }
            }
            for (int i = 0; i < t.children.Count; i++)
            {
                Collect(t.children[i], includeInactive, list, firstOnly);
                if (firstOnly && list.Count > 0)
                    return;
            }
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.AllGameObjects())
            {
                if (go.name == name && go.activeInHierarchy)
                    return go;
            }
            return null;
        }
    }
}
