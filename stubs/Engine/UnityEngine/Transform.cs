// Stand-in for UnityEngine.Transform and RectTransform: parent and children, local and world
// position, rotation (real quaternions) and scale through the parent chain, hasChanged.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 localPos, localScl = Vector3.one;
        internal Quaternion localRot = Quaternion.identity;
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        bool changed = true;

        /// <summary>Set by every change of this transform or of a parent.</summary>
        public bool hasChanged { get => changed; set => changed = value; }

        void Changed()
        {
            changed = true;
            foreach (Transform child in children) child.Changed();
        }

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public Transform root => parentTransform == null ? this : parentTransform.root;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => new List<Transform>(children).GetEnumerator();

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
                localScl = new Vector3(scale.x / parentScale.x, scale.y / parentScale.y, scale.z / parentScale.z);
            }
            Changed();
        }

        public Vector3 localPosition { get => localPos; set { localPos = value; Changed(); } }
        public Quaternion localRotation { get => localRot; set { localRot = value; Changed(); } }
        public Vector3 localScale { get => localScl; set { localScl = value; Changed(); } }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentTransform == null ? localPos : parentTransform.TransformPoint(localPos);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRot : parentTransform.rotation * localRot;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl);

        /// <summary>
        /// Uses world position, world rotation and lossy scale instead of the full parent matrix,
        /// so points given in a rotated child of a non-uniformly scaled parent come out without the
        /// skew that Unity applies.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale, local = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
        }

        public void Translate(Vector3 translation) => position += TransformDirection(translation);
        public void Translate(Vector3 translation, Transform relativeTo) =>
            position += relativeTo == null ? translation : relativeTo.TransformDirection(translation);
    }

    /// <summary>Replaces the Transform of a UI object; its rect comes from the size the scene sets.</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        /// <summary>
        /// The pivot is fixed at the centre and sizeDelta is taken as the whole size, whereas in
        /// Unity the rect also depends on the anchors and the pivot.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }
}
