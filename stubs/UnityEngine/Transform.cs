// Stand-in for Unity's Transform and RectTransform (UnityEngine): plain behaviour for running the plug-in outside the game; not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal List<Transform> children = new();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform parent { get => _parent; set => SetParent(value, true); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (!p) p = null;
            if (ReferenceEquals(p, _parent)) return;
            if (p is not null && p.IsChildOf(this)) { Debug.LogError("SetParent would create a cycle."); return; }
            bool was = go.activeInHierarchy;
            Vector3 wp = position; Quaternion wr = rotation;
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
            if (worldPositionStays) { position = wp; rotation = wr; }
            if (was != go.activeInHierarchy) go.Propagate(!was);
        }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public Transform Find(string n)
        {
            var cur = this;
            foreach (var part in n.Split('/'))
            {
                Transform hit = null;
                foreach (var c in cur.children) if (c.go.name == part) { hit = c; break; }
                if (hit is null) return null;
                cur = hit;
            }
            return cur;
        }
        public Transform root { get { var t = this; while (t._parent is not null) t = t._parent; return t; } }
        public bool IsChildOf(Transform p) { for (var t = this; t is not null; t = t._parent) if (ReferenceEquals(t, p)) return true; return false; }
        public Vector3 position
        {
            // The parent's position is simply added, without the parent's rotation or scale,
            // unlike Unity, where the parent's rotation and scale move the child's world position.
            get => _parent is null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent is null ? value : value - _parent.position;
        }
        public Quaternion rotation
        {
            get => _parent is null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        /// <summary>
        /// The local scale is returned unchanged, unlike Unity, which multiplies in the scales of
        /// all parents.
        /// </summary>
        public Vector3 lossyScale => localScale;
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public void Translate(Vector3 translation) => position += translation;
        /// <summary>
        /// Scale is ignored in this conversion, unlike Unity, which applies the transform's scale
        /// as well as its rotation and position.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) => position + rotation * p;
        public Vector3 InverseTransformPoint(Vector3 p) => Quaternion.Inverse(rotation) * (p - position);
        public int GetSiblingIndex() => _parent?.children.IndexOf(this) ?? 0;
        public void SetSiblingIndex(int index)
        {
            if (_parent is null) return;
            var l = _parent.children; l.Remove(this); l.Insert(Math.Clamp(index, 0, l.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
        /// <summary>
        /// The rectangle always starts at the origin and ignores anchors, unlike Unity, which
        /// offsets it by the pivot, giving x = -pivot.x * width.
        /// </summary>
        public Rect rect => new Rect(0f, 0f, sizeDelta.x, sizeDelta.y);
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var s = sizeDelta;
            if (axis == Axis.Horizontal) s.x = size; else s.y = size;
            sizeDelta = s;
        }
    }
}
