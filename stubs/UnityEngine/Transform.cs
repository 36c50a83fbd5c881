// Stand-in for Unity's UnityEngine.Transform (engine not rebuilt): the parent/child hierarchy (parent,
// SetParent, Find by path, GetChild, childCount, enumeration of children) and the local position,
// rotation and scale, with the world position (and TransformPoint / InverseTransformPoint) worked out
// through the parents' scale, rotation and position.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPositionValue = Vector3.zero;
        Quaternion localRotationValue = Quaternion.identity;
        Vector3 localScaleValue = Vector3.one;

        internal Transform()
        {
        }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        internal Transform RootTransform
        {
            get
            {
                Transform t = this;
                while (t.parentTransform != null)
                    t = t.parentTransform;
                return t;
            }
        }

        public void SetParent(Transform newParent)
        {
            if (newParent == parentTransform)
                return;
            for (Transform t = newParent; t != null; t = t.parentTransform)
            {
                if (t == this)
                {
                    Debug.LogError("A Transform cannot be made a child of itself or of its children: " + name);
                    return;
                }
            }
            // The world position, rotation and scale stay as they were.
            Vector3 worldPosition = position;
            Quaternion worldRotation = WorldRotation;
            Vector3 worldScale = WorldScale;
            if (parentTransform != null)
                parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null)
                newParent.children.Add(this);
            localPositionValue = newParent != null ? newParent.InverseTransformPoint(worldPosition) : worldPosition;
            localRotationValue = newParent != null ? Inverse(newParent.WorldRotation) * worldRotation : worldRotation;
            Vector3 parentScale = newParent != null ? newParent.WorldScale : Vector3.one;
            localScaleValue = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            Engine.RefreshTree(attachedGameObject);
        }

        // Called by Engine when a clone is built: no world position to keep.
        internal void SetParentLocal(Transform newParent)
        {
            if (parentTransform != null)
                parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null)
                newParent.children.Add(this);
        }

        internal void CopyLocal(Transform from)
        {
            localPositionValue = from.localPositionValue;
            localRotationValue = from.localRotationValue;
            localScaleValue = from.localScaleValue;
        }

        static float Divide(float a, float b) => b == 0f ? a : a / b;

        static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public Vector3 localPosition
        {
            get { return localPositionValue; }
            set { localPositionValue = value; }
        }

        public Quaternion localRotation
        {
            get { return localRotationValue; }
            set { localRotationValue = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotationValue.eulerAngles; }
            set { localRotationValue = Quaternion.Euler(value); }
        }

        public Vector3 localScale
        {
            get { return localScaleValue; }
            set { localScaleValue = value; }
        }

        public Vector3 position
        {
            get { return parentTransform != null ? parentTransform.TransformPoint(localPositionValue) : localPositionValue; }
            set { localPositionValue = parentTransform != null ? parentTransform.InverseTransformPoint(value) : value; }
        }

        Quaternion WorldRotation => parentTransform != null ? parentTransform.WorldRotation * localRotationValue : localRotationValue;

        Vector3 WorldScale
        {
            get
            {
                Vector3 s = localScaleValue;
                return parentTransform != null ? Vector3.Scale(parentTransform.WorldScale, s) : s;
            }
        }

        // A point in this transform's local space to world space.
        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 inParent = localPositionValue + localRotationValue * Vector3.Scale(localScaleValue, p);
            return parentTransform != null ? parentTransform.TransformPoint(inParent) : inParent;
        }

        // A world point to this transform's local space.
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = parentTransform != null ? parentTransform.InverseTransformPoint(p) : p;
            Vector3 v = Inverse(localRotationValue) * (inParent - localPositionValue);
            return new Vector3(Divide(v.x, localScaleValue.x), Divide(v.y, localScaleValue.y), Divide(v.z, localScaleValue.z));
        }

        public int childCount => children.Count;

        // A placeholder supplies the child that the prefab would have carried.
        public Transform GetChild(int index)
        {
            while (attachedGameObject.isPlaceholder && index >= children.Count)
                Engine.SupplyChild(attachedGameObject, "child" + children.Count);
            // An index still out of range (a negative one, or one past the children of an object
            // that is not a placeholder) throws ArgumentOutOfRangeException from the list here,
            // where Unity throws a UnityException.
            return children[index];
        }

        // A path of child names separated by '/', inactive children included.
        public Transform Find(string path)
        {
            Transform current = this;
            // A null path throws NullReferenceException at this Split, where Unity throws
            // ArgumentNullException.
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null && current.attachedGameObject.isPlaceholder)
                    next = Engine.SupplyChild(current.attachedGameObject, part);
                if (next == null)
                    return null;
                current = next;
            }
            return current;
        }

        public IEnumerator GetEnumerator() => new ChildEnumerator(this);

        // By index over the live child list, as Unity's enumerator does.
        sealed class ChildEnumerator : IEnumerator
        {
            readonly Transform owner;
            int index = -1;

            public ChildEnumerator(Transform owner)
            {
                this.owner = owner;
            }

            public object Current => owner.children[index];

            public bool MoveNext() => ++index < owner.children.Count;

            public void Reset() => index = -1;
        }
    }
}
