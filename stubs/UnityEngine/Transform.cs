// Stand-in for the Unity engine's Transform and RectTransform: the hierarchy, local/world position,
// rotation and scale, and the UI rectangle computed from anchors, pivot and size as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Transform stores only local position, rotation and scale and derives world values by walking
    /// up parentRef on every read. SetParent keeps the parent's children list or the scene's root
    /// list in step and, by default, rewrites the local values so the world pose survives the move.
    /// RectTransform replaces localPosition with a value computed from anchors, pivot,
    /// anchoredPosition and the parent's rect size, and falls back to the screen size when the
    /// parent has no rect.
    /// </summary>
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentRef;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 _localPosition;
        internal Quaternion localRotationRaw = Quaternion.identity;
        Vector3 _localScale = Vector3.one;

        public virtual Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Quaternion localRotation { get => localRotationRaw; set => localRotationRaw = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }
        public Vector3 localEulerAngles { get => localRotationRaw.eulerAngles; set => localRotationRaw = Quaternion.Euler(value); }

        public Transform parent { get => parentRef; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentRef != null) t = t.parentRef; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// A root object here always reports index 0, and SetSiblingIndex does nothing on it. Unity
        /// instead orders root objects among the scene's roots.
        /// </summary>
        public int GetSiblingIndex() => parentRef == null ? 0 : parentRef.children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            if (parentRef == null) return;
            var l = parentRef.children; l.Remove(this);
            l.Insert(Math.Max(0, Math.Min(index, l.Count)), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Transform Find(string n)
        {
            Transform cur = this;
            foreach (var part in n.Split('/'))
            {
                cur = cur.children.FirstOrDefault(c => c.gameObject.name == part);
                if (cur == null) return null;
            }
            return cur;
        }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentRef) if (t == p) return true; return false; }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentRef)) return;
            var go = gameObject;
            bool wasActive = go.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            if (parentRef != null) parentRef.children.Remove(this);
            else go.sceneRef.Data?.roots.Remove(go);
            parentRef = p;
            if (p != null) p.children.Add(this);
            else go.sceneRef.Data?.roots.Add(go);
            if (p != null) go.sceneRef = p.root.gameObject.sceneRef;
            if (worldPositionStays)
            {
                rotation = wr;
                var ps = p != null ? p.lossyScale : Vector3.one;
                localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
                position = wp;
            }
            EngineLoop.InvokeMessageInHierarchy(go, "OnTransformParentChanged");
            bool isActive = go.activeInHierarchy;
            if (wasActive != isActive) EngineLoop.HierarchyActiveChanged(go, isActive);
        }
        static float Div(float a, float b) => Math.Abs(b) < 1e-6f ? a : a / b;

        internal IEnumerable<Transform> SelfAndDescendants()
        {
            yield return this;
            foreach (var c in children.ToList())
                foreach (var d in c.SelfAndDescendants()) yield return d;
        }

        public Quaternion rotation
        {
            get => parentRef == null ? localRotationRaw : parentRef.rotation * localRotationRaw;
            set => localRotationRaw = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentRef == null ? localScale : Vector3.Scale(parentRef.lossyScale, localScale);
        public Vector3 position
        {
            get => parentRef == null ? localPosition : parentRef.TransformPoint(localPosition);
            set => localPosition = parentRef == null ? value : parentRef.InverseTransformPoint(value);
        }
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(p, lossyScale);
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = Quaternion.Inverse(rotation) * (p - position);
            var s = lossyScale;
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public void Rotate(Vector3 euler) => Rotate(euler, Space.Self);
        public void Rotate(Vector3 euler, Space space)
        {
            var q = Quaternion.Euler(euler);
            if (space == Space.Self) localRotationRaw = localRotationRaw * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z), Space.Self);
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space space)
        {
            var a = axis.normalized * (float)Math.Sin(angle * Mathf.Deg2Rad / 2);
            var q = new Quaternion(a.x, a.y, a.z, (float)Math.Cos(angle * Mathf.Deg2Rad / 2));
            if (space == Space.Self) localRotationRaw = localRotationRaw * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z, Space space) => Rotate(new Vector3(x, y, z), space);
        public void Translate(Vector3 d) => position += rotation * d;
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

        Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f);
        Vector2 _pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin { get => _anchorMin; set => _anchorMin = value; }
        public Vector2 anchorMax { get => _anchorMax; set => _anchorMax = value; }
        public Vector2 pivot { get => _pivot; set => _pivot = value; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchoredPosition { get; set; }
        float _z;

        internal Vector2 ParentSize()
        {
            if (parentRef is RectTransform prt) return prt.rect.size;
            return new Vector2(Screen.width, Screen.height);
        }
        Vector2 AnchorReference()
        {
            var ps = ParentSize();
            Vector2 ppivot = parentRef is RectTransform prt ? prt.pivot : new Vector2(0.5f, 0.5f);
            var refPoint = new Vector2(_anchorMin.x + (_anchorMax.x - _anchorMin.x) * _pivot.x, _anchorMin.y + (_anchorMax.y - _anchorMin.y) * _pivot.y);
            return new Vector2((refPoint.x - ppivot.x) * ps.x, (refPoint.y - ppivot.y) * ps.y);
        }
        public override Vector3 localPosition
        {
            get { var r = AnchorReference() + anchoredPosition; return new Vector3(r.x, r.y, _z); }
            set { anchoredPosition = (Vector2)value - AnchorReference(); _z = value.z; }
        }
        public Vector3 anchoredPosition3D
        {
            get => new Vector3(anchoredPosition.x, anchoredPosition.y, _z);
            set { anchoredPosition = value; _z = value.z; }
        }

        public Rect rect
        {
            get
            {
                var ps = ParentSize();
                var size = new Vector2(ps.x * (_anchorMax.x - _anchorMin.x) + sizeDelta.x, ps.y * (_anchorMax.y - _anchorMin.y) + sizeDelta.y);
                return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
            }
        }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, _pivot);
            set
            {
                var d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - _pivot);
            }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - _pivot);
            set
            {
                var d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, _pivot);
            }
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var ps = ParentSize();
            var sd = sizeDelta;
            sd[i] = size - ps[i] * (_anchorMax[i] - _anchorMin[i]);
            sizeDelta = sd;
        }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            var amin = _anchorMin; var amax = _anchorMax;
            amin[axis] = end ? 1 : 0; amax[axis] = end ? 1 : 0;
            _anchorMin = amin; _anchorMax = amax;
            var sd = sizeDelta; sd[axis] = size; sizeDelta = sd;
            var ap = anchoredPosition;
            ap[axis] = end ? -inset - size * (1 - _pivot[axis]) : inset + size * _pivot[axis];
            anchoredPosition = ap;
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.x, r.y, 0));
            corners[1] = TransformPoint(new Vector3(r.x, r.yMax, 0));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.y, 0));
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.x, r.y, 0); corners[1] = new Vector3(r.x, r.yMax, 0);
            corners[2] = new Vector3(r.xMax, r.yMax, 0); corners[3] = new Vector3(r.xMax, r.y, 0);
        }
        /// <summary>
        /// The body is empty because rect, localPosition and the offsets are recomputed on every
        /// read. Unlike in Unity, there is no cached layout to refresh.
        /// </summary>
        public void ForceUpdateRectTransforms() { }
    }
}
