// Stand-in for UnityEngine (core): Transform hierarchy with real local/world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public enum Space { World, Self }

    public partial class Transform : Component, IEnumerable {
        internal Vector3 m_localPosition = Vector3.zero;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;
        internal Transform m_parent;
        internal List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
        public Quaternion localRotation { get => m_localRotation; set => m_localRotation = value; }
        public Vector3 localScale { get => m_localScale; set => m_localScale = value; }
        public Vector3 localEulerAngles { get => m_localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 position {
            get => m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
            set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }
        public Quaternion rotation {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public Matrix4x4 localToWorldMatrix {
            get { var m = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale); return m_parent == null ? m : m_parent.localToWorldMatrix * m; }
        }

        public Vector3 TransformPoint(Vector3 p) {
            Vector3 w = m_localRotation * Vector3.Scale(m_localScale, p) + m_localPosition;
            return m_parent == null ? w : m_parent.TransformPoint(w);
        }
        public Vector3 InverseTransformPoint(Vector3 p) {
            Vector3 l = m_parent == null ? p : m_parent.InverseTransformPoint(p);
            return InvScale(Quaternion.Inverse(m_localRotation) * (l - m_localPosition), m_localScale);
        }
        static Vector3 InvScale(Vector3 v, Vector3 s) => new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_localRotation * q; else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) {
            if (relativeTo == Space.Self) localRotation = m_localRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
            Vector3 d = worldPosition - position;
            if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp);
        }

        // ---- hierarchy ----
        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public Transform root { get { Transform t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];
        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();
        /// <summary>
        /// A root transform keeps its order here, while Unity's SetSiblingIndex also reorders root
        /// objects within the scene.
        /// </summary>
        public void SetSiblingIndex(int index) {
            if (m_parent == null) return;
            m_parent.m_children.Remove(this);
            m_parent.m_children.Insert(Math.Max(0, Math.Min(index, m_parent.m_children.Count)), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Transform Find(string n) {
            Transform t = this;
            foreach (var part in n.Split('/')) {
                Transform next = null;
                foreach (var c in t.m_children) if (c.gameObject.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        /// <summary>
        /// Nothing here stops a transform from being parented under itself or one of its own
        /// descendants; Unity refuses such a parent and logs an error.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays) {
            if (p == m_parent) return;
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            int scene = root.gameObject.m_sceneId;
            SetParentRaw(p);
            if (p == null) gameObject.m_sceneId = scene;
            if (worldPositionStays) {
                position = wp; rotation = wr;
                localScale = m_parent == null ? ws : InvScale(ws, m_parent.lossyScale);
            }
            if (wasActive != gameObject.activeInHierarchy) Engine.ActiveChanged(gameObject, !wasActive);
            else if (gameObject.activeInHierarchy) Engine.ActivateTree(gameObject);
        }
        internal void SetParentRaw(Transform p) {
            m_parent?.m_children.Remove(this);
            m_parent = p;
            p?.m_children.Add(this);
        }
    }

    public partial class RectTransform : Transform { }
}
