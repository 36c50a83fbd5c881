// Stand-in for the Unity player loop (engine not rebuilt). Engine is the host's handle on it: Frame runs
// one frame (pending Starts, FixedUpdate steps, Update, coroutines, Invoke calls, LateUpdate, deferred
// Destroy, then Time advances by FrameTime); RunFor / RunUntil run many; Reset clears everything;
// FillPlaceholders gives the empty fields of a tree blank placeholders (DESIGN.md, "The engine
// stand-in"). Inside it keeps the objects, runs the Awake / OnEnable / OnDisable / OnDestroy lifecycle,
// finds messages by name by reflection (as Unity does) and clones trees for Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        // Placeholders are made this many levels deep, no deeper.
        const int MaxPlaceholderDepth = 3;

        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeCall> invokes = new List<InvokeCall>();
        static readonly List<PendingDestroy> pendingDestroys = new List<PendingDestroy>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        // The scene's own objects that a field of their type gets instead of a placeholder (UseInFields).
        static readonly Dictionary<Type, Object> sceneObjects = new Dictionary<Type, Object>();
        static int frame;
        internal static int CurrentFrame => frame;
        static float fixedTime;
        static string pendingScene;

        sealed class InvokeCall
        {
            public MonoBehaviour owner;
            public string method;
            public float time;
        }

        sealed class PendingDestroy
        {
            public Object target;
            public float time;
        }

        /// <summary>Game time that one frame takes, in seconds (default 1/30).</summary>
        public static float FrameTime { get; set; } = 1f / 30f;

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            frame++;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.unscaledDeltaTime = FrameTime;
            behaviours.RemoveAll(b => b.destroyed);
            gameObjects.RemoveAll(g => g.destroyed);

            RunStarts();
            while (fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                fixedTime += Time.fixedDeltaTime;
                SendToAll("FixedUpdate");
            }
            SendToAll("Update");
            RunCoroutines();
            RunInvokes();
            SendToAll("LateUpdate");
            RunDestroys();
            if (pendingScene != null)
                LoadEmptyScene();

            Time.time += Time.deltaTime;
            Time.realtimeSinceStartup += FrameTime;
            Time.renderedFrameCount++;
        }

        /// <summary>Runs frames for that many seconds of frame time (unscaled).</summary>
        public static void RunFor(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / FrameTime - 1e-4));
            for (int i = 0; i < frames; i++)
                Frame();
        }

        /// <summary>
        /// Runs frames, sleeping about 1 ms of real time after each so that HTTP replies can arrive,
        /// until done() is true or maxSeconds of frame time have passed. Returns done().
        /// </summary>
        public static bool RunUntil(Func<bool> done, float maxSeconds)
        {
            float elapsed = 0f;
            while (!done())
            {
                if (elapsed >= maxSeconds)
                    return false;
                // A reply on its way gets up to 20 ms of real time before the frame, so that a busy
                // machine's slow server does not run the game clock out.
                SpinWait.SpinUntil(() => Volatile.Read(ref WWW.inFlight) == 0, 20);
                Frame();
                elapsed += FrameTime;
                Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>Destroys every object and clears the engine's state and clock (for tests).</summary>
        public static void Reset()
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (!go.destroyed && go.transform.parentTransform == null)
                    DestroyNow(go);
            }
            gameObjects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroys.Clear();
            frame = 0;
            fixedTime = 0f;
            pendingScene = null;
            sceneObjects.Clear();
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.unscaledDeltaTime = 0f;
            Time.realtimeSinceStartup = 0f;
            Time.renderedFrameCount = 0;
            Time.timeScale = 1f;
            Resources.ClearCache();
            Caching.CleanCache();
            PlayerPrefs.ClearCache();
            Application.ResetState();
        }

        /// <summary>
        /// Gives every empty field that a prefab or scene would have wired (public, or [SerializeField])
        /// of an engine-object type, on the components of the tree, a blank placeholder of its type: a
        /// child GameObject named after the field for GameObject and component types (with the component
        /// added), a blank instance for asset types. Placeholders' own components are filled the same
        /// way, a few levels deep. Arrays and lists are left as they are. A field of a type that the
        /// scene named in UseInFields gets the scene's object instead.
        /// </summary>
        public static void FillPlaceholders(GameObject root)
        {
            if (root == null)
                return;
            FillTree(root, root.isPlaceholder ? root.placeholderDepth : 0);
        }

        /// <summary>
        /// An empty field of the object's own type, filled now or later (a placeholder's supplied
        /// component), gets this object of the scene instead of a placeholder: the link that the scene
        /// would have wired to it (one of its screens). Kept until Reset.
        /// </summary>
        public static void UseInFields(Object sceneObject)
        {
            sceneObjects[sceneObject.GetType()] = sceneObject;
        }

        // ---- objects ----

        internal static void Register(GameObject go) => gameObjects.Add(go);

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (!go.destroyed)
                    yield return go;
            }
        }

        // Objects of that type on active objects in the scene.
        internal static IEnumerable<Object> LiveSceneObjects(Type type)
        {
            foreach (GameObject go in AllGameObjects())
            {
                if (!go.activeInHierarchy)
                    continue;
                if (type.IsInstanceOfType(go))
                    yield return go;
                foreach (Component c in go.components.ToArray())
                {
                    if (!c.destroyed && type.IsInstanceOfType(c))
                        yield return c;
                }
            }
        }

        internal static Component AddComponent(GameObject go, Type type, Action<Component> beforeAwake)
        {
            if (go == null || go.destroyed)
                return null;
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform))
            {
                Debug.LogError("AddComponent: cannot add a component of type " + type.FullName);
                return null;
            }
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                Type needed = required.m_Type0;
                if (needed != null && FirstComponent(go, needed) == null)
                    AddComponent(go, needed, null);
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.attachedGameObject = go;
            go.components.Add(c);
            beforeAwake?.Invoke(c);
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                Refresh(mb);
            }
            return c;
        }

        static Component FirstComponent(GameObject go, Type type)
        {
            foreach (Component c in go.components)
            {
                if (type.IsInstanceOfType(c))
                    return c;
            }
            return null;
        }

        internal static void LoadSceneAtEndOfFrame(string name) => pendingScene = name;

        // Scenes are not written: the scene that loads is empty, so the old one's objects just go.
        static void LoadEmptyScene()
        {
            string name = pendingScene;
            pendingScene = null;
            Debug.Log("LoadLevel(" + name + "): scenes are not written; the scene loads empty");
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (!go.destroyed && go.transform.parentTransform == null && go.InScene)
                    DestroyNow(go);
            }
            Application.SceneLoaded(name);
        }

        // ---- lifecycle ----

        // Brings a behaviour's Awake / OnEnable / OnDisable up to date with its object's state.
        internal static void Refresh(MonoBehaviour b)
        {
            if (b.destroyed || b.attachedGameObject == null)
                return;
            GameObject go = b.attachedGameObject;
            if (go.activeInHierarchy && !b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
                if (b.destroyed)
                    return;
            }
            bool active = go.activeInHierarchy;
            bool shouldBeEnabled = active && b.enabledFlag && b.awoken;
            if (shouldBeEnabled && !b.enableCalled)
            {
                b.enableCalled = true;
                Send(b, "OnEnable");
            }
            else if (!shouldBeEnabled && b.enableCalled)
            {
                b.enableCalled = false;
                Send(b, "OnDisable");
            }
            // Coroutines end when their object is deactivated (not when the behaviour is disabled).
            if (!active)
                StopCoroutines(b);
        }

        internal static void RefreshTree(GameObject go)
        {
            if (go == null || go.destroyed)
                return;
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb)
                    Refresh(mb);
            }
            foreach (Transform child in go.transform.children.ToArray())
                RefreshTree(child.attachedGameObject);
        }

        static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour b in behaviours.ToArray())
                {
                    if (b.started || b.destroyed || !b.enableCalled)
                        continue;
                    b.started = true;
                    any = true;
                    if (Send(b, "Start") is IEnumerator routine)
                        StartCoroutine(b, routine);
                }
            }
        }

        static void SendToAll(string message)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.started && b.enableCalled && !b.destroyed && FindMessage(b.GetType(), message) != null)
                    Send(b, message);
            }
        }

        // Finds a parameterless method by name, of any access, on the type or a base class.
        static MethodInfo FindMessage(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out MethodInfo found))
                return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (found != null)
                    break;
            }
            messages[(type, name)] = found;
            return found;
        }

        // Calls a message if the behaviour has it; an exception it throws is logged and the frame goes on.
        static object Send(MonoBehaviour b, string message)
        {
            MethodInfo method = FindMessage(b.GetType(), message);
            if (method == null)
                return null;
            try
            {
                return method.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: the routine is null");
                return null;
            }
            if (owner.destroyed || !owner.attachedGameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines)
            {
                if (c.owner == (object)owner)
                    c.finished = true;
            }
        }

        // Runs the coroutine up to its next yield and notes what it waits for.
        static void Step(Coroutine c)
        {
            while (!c.finished)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.finished = true;
                    return;
                }
                if (c.finished)
                    return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                        c.finished = true;
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.waitFor = yielded;
                c.waitFrame = frame;
                if (yielded is WaitForSeconds wait)
                    c.resumeAt = Time.time + wait.seconds;
                return;
            }
        }

        static bool Ready(Coroutine c)
        {
            if (frame <= c.waitFrame)
                return false;
            switch (c.waitFor)
            {
                case WaitForSeconds _:
                    return Time.time >= c.resumeAt;
                case WWW www:
                    return www.isDone;
                case AsyncOperation operation:
                    return operation.isDone;
                case Coroutine other:
                    return other.finished;
                default:
                    return true;
            }
        }

        static void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.finished)
                    continue;
                if (c.owner.destroyed || !c.owner.attachedGameObject.activeInHierarchy)
                {
                    c.finished = true;
                    continue;
                }
                if (Ready(c))
                    Step(c);
            }
            coroutines.RemoveAll(c => c.finished);
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay)
        {
            invokes.Add(new InvokeCall { owner = owner, method = method, time = Time.time + delay });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
        }

        static void RunInvokes()
        {
            var due = new List<InvokeCall>();
            foreach (InvokeCall call in invokes)
            {
                if (call.time <= Time.time)
                    due.Add(call);
            }
            // Earliest first; equal times in the order they were asked for.
            due.Sort((a, b) => a.time != b.time ? a.time.CompareTo(b.time) : invokes.IndexOf(a).CompareTo(invokes.IndexOf(b)));
            foreach (InvokeCall call in due)
            {
                if (!invokes.Remove(call) || call.owner.destroyed)
                    continue;
                if (FindMessage(call.owner.GetType(), call.method) == null)
                {
                    Debug.LogError("Trying to Invoke method: " + call.owner.GetType().Name + "." + call.method + " couldn't be called.");
                    continue;
                }
                Send(call.owner, call.method);
            }
        }

        // ---- Destroy ----

        internal static void ScheduleDestroy(Object target, float delay)
        {
            pendingDestroys.Add(new PendingDestroy { target = target, time = Time.time + delay });
        }

        static void RunDestroys()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (PendingDestroy p in pendingDestroys.ToArray())
                {
                    if (p.time > Time.time + 1e-5f)
                        continue;
                    pendingDestroys.Remove(p);
                    any = true;
                    DestroyNow(p.target);
                }
            }
        }

        internal static void DestroyNow(Object target)
        {
            if (target is null || target.destroyed)
                return;
            switch (target)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the Transform component of a GameObject is not allowed: destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    target.destroyed = true;
                    break;
            }
        }

        static void DestroyGameObject(GameObject root)
        {
            var tree = new List<GameObject>();
            CollectTree(root, tree);
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.enableCalled)
                    {
                        mb.enableCalled = false;
                        Send(mb, "OnDisable");
                    }
                }
            }
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
                        Send(mb, "OnDestroy");
                }
            }
            root.transform.SetParentLocal(null);
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                    if (c is MonoBehaviour mb)
                        Forget(mb);
                }
                go.destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.enableCalled)
                {
                    mb.enableCalled = false;
                    Send(mb, "OnDisable");
                }
                if (mb.awoken && !mb.destroyed)
                    Send(mb, "OnDestroy");
                Forget(mb);
            }
            c.attachedGameObject?.components.Remove(c);
            c.destroyed = true;
        }

        static void Forget(MonoBehaviour mb)
        {
            StopCoroutines(mb);
            CancelInvoke(mb, null);
        }

        static void CollectTree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transform.children.ToArray())
                CollectTree(child.attachedGameObject, list);
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original)
        {
            switch (original)
            {
                case GameObject go:
                    return CloneGameObject(go, null);
                case Component c:
                    var map = new Dictionary<object, Object>(ReferenceEqualityComparer.Instance);
                    CloneGameObject(c.attachedGameObject, map);
                    return map[c];
                default:
                    Object copy = original.CloneAsset();
                    copy.name = original.name + "(Clone)";
                    return copy;
            }
        }

        // Clones the whole tree with its components: fields copied, references to objects inside the
        // tree (also in arrays and lists) turned to the clones; then Awake / OnEnable as Unity does.
        static GameObject CloneGameObject(GameObject original, Dictionary<object, Object> map)
        {
            map = map ?? new Dictionary<object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component from, Component to)>();
            GameObject root = CloneStructure(original, null, map, pairs);
            root.name = original.name + "(Clone)";
            foreach (var (from, to) in pairs)
            {
                CopyFields(from, to, map);
                if (from is Behaviour b)
                    ((Behaviour)to).enabledFlag = b.enabledFlag;
            }
            foreach (var (_, to) in pairs)
            {
                if (to is MonoBehaviour mb)
                    behaviours.Add(mb);
            }
            RefreshTree(root);
            return root;
        }

        static GameObject CloneStructure(GameObject original, GameObject parent, Dictionary<object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(original.name);
            go.activeSelfFlag = original.activeSelfFlag;
            go.layer = original.layer;
            go.isPlaceholder = original.isPlaceholder;
            go.placeholderDepth = original.placeholderDepth;
            map[original] = go;
            map[original.transform] = go.transform;
            go.transform.CopyLocal(original.transform);
            if (parent != null)
                go.transform.SetParentLocal(parent.transform);
            foreach (Component c in original.components)
            {
                if (c is Transform)
                    continue;
                var copy = (Component)RuntimeHelpers.GetUninitializedObject(c.GetType());
                copy.attachedGameObject = go;
                go.components.Add(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in original.transform.children)
                CloneStructure(child.attachedGameObject, go, map, pairs);
            return go;
        }

        static bool IsEngineBase(Type t) =>
            t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object) || t == typeof(object);

        static void CopyFields(Component from, Component to, Dictionary<object, Object> map)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = from.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(flags))
                    f.SetValue(to, Remap(f.GetValue(from), map));
            }
        }

        static object Remap(object value, Dictionary<object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object clone) ? clone : o;
                case Array array:
                    var arrayCopy = (Array)array.Clone();
                    if (!array.GetType().GetElementType().IsValueType)
                    {
                        for (int i = 0; i < arrayCopy.Length; i++)
                        {
                            if (arrayCopy.GetValue(i) is Object element)
                                arrayCopy.SetValue(Remap(element, map), i);
                        }
                    }
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                        listCopy.Add(item is Object element ? Remap(element, map) : item);
                    return listCopy;
                default:
                    return value;
            }
        }

        // ---- placeholders ----

        static void FillTree(GameObject go, int depth)
        {
            foreach (Component c in go.components.ToArray())
                FillFields(c, depth);
            foreach (Transform child in go.transform.children.ToArray())
            {
                GameObject childObject = child.attachedGameObject;
                // A placeholder child was filled when it was made.
                if (!childObject.isPlaceholder || childObject.placeholderDepth <= depth)
                    FillTree(childObject, depth);
            }
        }

        static void FillFields(Component c, int depth)
        {
            if (c is Transform || depth >= MaxPlaceholderDepth)
                return;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = c.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
                        continue;
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
                        continue;
                    // Unity never leaves a serialized curve null.
                    if (f.FieldType == typeof(AnimationCurve))
                    {
                        if (f.GetValue(c) == null)
                            f.SetValue(c, new AnimationCurve());
                        continue;
                    }
                    // Unity never leaves a serialized array null.
                    if (f.FieldType.IsArray && f.GetValue(c) == null)
                        f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                    // Array slots that the prefab would have wired.
                    if (f.GetValue(c) is Array array && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
                    {
                        for (int i = 0; i < array.Length; i++)
                            if ((Object)array.GetValue(i) == null)
                                array.SetValue(MakePlaceholder(f.FieldType.GetElementType(), f.Name + i, c.attachedGameObject, depth + 1), i);
                        continue;
                    }
                    if (!typeof(Object).IsAssignableFrom(f.FieldType))
                        continue;
                    // Unity's null: a component made with `new` is empty too.
                    if ((Object)f.GetValue(c) != null)
                        continue;
                    Object placeholder = MakePlaceholder(f.FieldType, f.Name, c.attachedGameObject, depth + 1);
                    if (placeholder != null)
                        f.SetValue(c, placeholder);
                }
            }
        }

        internal static Transform SupplyChild(GameObject go, string name) =>
            ((GameObject)MakePlaceholder(typeof(GameObject), name, go, 0)).transform;

        // A blank object of that type named name: a child of parent for GameObject and component types.
        static Object MakePlaceholder(Type type, string name, GameObject parent, int depth)
        {
            if (sceneObjects.TryGetValue(type, out Object sceneObject) && sceneObject != null)
                return sceneObject;
            // An abstract component type (a UITweener field) gets the first concrete one of its kind.
            if (type.IsAbstract && typeof(Component).IsAssignableFrom(type))
                type = type.Assembly.GetTypes().Where(t => type.IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters)
                    .OrderBy(t => t.FullName, StringComparer.Ordinal).FirstOrDefault() ?? type;
            if (type.IsAbstract)
                return null;
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = new GameObject(name);
                go.isPlaceholder = true;
                go.placeholderDepth = depth;
                // Built inactive, so that its fields are filled before it wakes.
                go.activeSelfFlag = false;
                go.transform.SetParentLocal(parent.transform);
                Component component = null;
                if (type == typeof(Transform))
                    component = go.transform;
                else if (type != typeof(GameObject))
                    component = AddComponent(go, type, null);
                FillTree(go, depth);
                go.activeSelfFlag = true;
                RefreshTree(go);
                if (type == typeof(GameObject))
                    return go;
                return component;
            }
            return Blank(type, name);
        }

        // A placeholder asked for a component that it lacks: it gets one, filled as the prefab's would be.
        internal static Component Supply(GameObject go, Type type)
        {
            if (go.destroyed || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform))
                return null;
            return AddComponent(go, type, c => FillFields(c, 0));
        }

        // A blank asset of that type (a prefab placeholder for GameObject and component types).
        internal static Object Blank(Type type, string name)
        {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = new GameObject(name);
                go.isPlaceholder = true;
                go.isAsset = true;
                if (type == typeof(GameObject))
                    return go;
                return type == typeof(Transform) ? go.transform : Supply(go, type);
            }
            if (type.IsAbstract)
                return null;
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            var blank = (Object)(ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type));
            blank.name = name;
            return blank;
        }
    }
}
