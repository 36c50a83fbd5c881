// Stand-in for Unity's UnityEngine.Object (engine not rebuilt): the base of every engine object, with
// Unity's null rule (a destroyed object equals null and converts to false), Instantiate, Destroy
// (deferred to the end of the frame), DestroyImmediate and the FindObject(s)OfType searches.
// Also UnityException.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public Object()
        {
        }

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() => objectName;

        internal virtual void SetName(string value) => objectName = value ?? "";

        internal Object CloneAsset() => (Object)MemberwiseClone();

        public static Object Instantiate(Object original)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            return Engine.Clone(original);
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (obj == null)
                return;
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj == null)
                return;
            Engine.DestroyNow(obj);
        }

        public static void DestroyObject(Object obj) => Destroy(obj, 0f);

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Object o in Engine.LiveSceneObjects(typeof(T)))
                return (T)o;
            return null;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>(Engine.LiveSceneObjects(type));
            Array array = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++)
                array.SetValue(found[i], i);
            // An array of the asked type, so that "as T[]" works as in Unity.
            return (Object[])array;
        }

        // A component made with `new` instead of AddComponent has no object: Unity counts it as null.
        static bool IsNull(Object o) => o is null || o.destroyed || (o is Component c && c.attachedGameObject is null);

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other)
        {
            if (other is Object o)
                return this == o;
            return other == null && IsNull(this);
        }

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => name + " (" + GetType().FullName + ")";
    }

    public class UnityException : Exception
    {
    }
}
