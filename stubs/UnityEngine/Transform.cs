// Stand-in for UnityEngine.Transform and RectTransform: hierarchy, local and world position/rotation/scale, path lookup.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentT;
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        internal Transform() { }

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Enumerates a copy of the child list, so a foreach that reparents children still visits
        /// each one; Unity's enumerator reads the live list by index and skips some.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentT)) return;
            Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
            bool wasLive = gameObject.live;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; SetLossyScale(scale); }
            bool nowLive = gameObject.live;
            if (wasLive && !nowLive) { parentT = null; FrameLoop.Deactivate(gameObject); parentT = p; }
            else if (!wasLive && nowLive) FrameLoop.Activate(gameObject);
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        /// <summary>Hangs this (fresh) object under p without lifecycle messages.</summary>
        internal void Attach(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position; Quaternion rot = rotation;
            parentT?.children.Remove(this);
            parentT = p; p.children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
        }
        internal RectTransform ReplaceWithRect()
        {
            var r = new RectTransform { parentT = parentT, localPosition = localPosition, localRotation = localRotation, localScale = localScale };
            r.children.AddRange(children);
            foreach (Transform c in children) c.parentT = r;
            if (parentT != null) parentT.children[parentT.children.IndexOf(this)] = r;
            r.gameObject = gameObject;
            gameObject.components[0] = r;
            return r;
        }
        internal Transform FindRoot(string path)
        {
            int i = path.IndexOf('/');
            if ((i < 0 ? path : path.Substring(0, i)) != name) return null;
            return i < 0 ? this : Find(path.Substring(i + 1));
        }

        public Quaternion rotation
        {
            get => parentT == null ? localRotation : parentT.rotation * localRotation;
            set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
            set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        internal Vector3 lossyScale => parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale);
        void SetLossyScale(Vector3 s)
        {
            Vector3 p = parentT == null ? Vector3.one : parentT.lossyScale;
            localScale = new Vector3(p.x == 0 ? s.x : s.x / p.x, p.y == 0 ? s.y : s.y / p.y, p.z == 0 ? s.z : s.z / p.z);
        }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }

        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);
        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Vector3 s = lossyScale;
                Vector3 inv = new Vector3(s.x == 0 ? 0 : 1 / s.x, s.y == 0 ? 0 : 1 / s.y, s.z == 0 ? 0 : 1 / s.z);
                return Matrix4x4.TRS(Vector3.zero, Quaternion.identity, inv) * Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(rotation), Vector3.one)
                    * Matrix4x4.TRS(-position, Quaternion.identity, Vector3.one);
            }
        }

        /// <summary>
        /// Steps in the parent's space, so a scaled parent scales the step; Unity's Translate adds
        /// TransformDirection of the vector to position, in world units that ignore scale.
        /// </summary>
        public void Translate(float x, float y, float z) => localPosition += localRotation * new Vector3(x, y, z);
        public void Rotate(Vector3 euler) => localRotation = localRotation * Quaternion.Euler(euler);
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
    }

    public class RectTransform : Transform
    {
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; }
        /// <summary>
        /// The local position's x and y, as if the anchors met at the parent's pivot; Unity
        /// measures it from the anchors' reference point.
        /// </summary>
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        // Lower-left corner relative to the anchors; moving it keeps the upper-right corner in place.
        public Vector2 offsetMin
        {
            get => anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y);
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += new Vector2(d.x * (1 - pivot.x), d.y * (1 - pivot.y));
            }
        }
    }
}
