// Stand-in for UnityEngine.Transform: the parent/child tree and positions (world = parent's world + local; no rotation math).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentValue;

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 position
        {
            // World position is the parent's world position plus local, ignoring parent rotation
            // and scale, which Unity applies.
            get { return parentValue == null ? localPosition : parentValue.position + localPosition; }
            set { localPosition = parentValue == null ? value : value - parentValue.position; }
        }
        public Vector3 lossyScale { get { return parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale); } }
        public Transform parent { get { return parentValue; } set { SetParent(value, true); } }
        public Transform root { get { return parentValue == null ? this : parentValue.root; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            var world = position;
            bool wasActive = gameObject != null && gameObject.activeInHierarchy;
            parentValue?.children.Remove(this);
            parentValue = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) position = world;
            if (gameObject != null && !wasActive && gameObject.activeInHierarchy) Engine.AwakeHierarchy(gameObject);
        }

        public Vector3 InverseTransformPoint(Vector3 point) { return point - position; }
        /// <summary>
        /// Does nothing here; Unity turns the transform to face the point.
        /// </summary>
        public void LookAt(Vector3 worldPosition) { }
        public void Rotate(Vector3 eulers) { eulerAngles += eulers; }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
        internal void CopyFrom(Transform other) { localPosition = other.localPosition; localScale = other.localScale; rotation = other.rotation; }
    }
}
