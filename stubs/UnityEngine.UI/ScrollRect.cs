// Stand-in for UnityEngine.UI's ScrollRect: content and viewport, scroll axes, normalized positions (held as
// values; drags move them when the content is larger than the viewport; content no larger reports what its
// bounds give), velocity with inertia, and onValueChanged fired in LateUpdate when the position changed, as
// Unity does.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }
        public enum ScrollbarVisibility { Permanent = 0, AutoHide = 1, AutoHideAndExpandViewport = 2 }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] float m_Elasticity = 0.1f;
        [SerializeField] bool m_Inertia = true;
        [SerializeField] float m_DecelerationRate = 0.135f;
        [SerializeField] float m_ScrollSensitivity = 1f;
        [SerializeField] Vector2 m_NormalizedPosition = new Vector2(0f, 1f);
        ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        Vector2 m_Velocity, m_PrevPosition = new Vector2(0f, 1f);
        bool m_Dragging, m_Reported;

        /// <summary>The scrolled content; without one, the child "Content" (under "Viewport"), made when missing.</summary>
        public RectTransform content
        {
            get
            {
                if (m_Content == null && gameObject != null)
                {
                    var found = FindDeep(transform, "Content");
                    m_Content = found != null ? found : NewChild(viewport, "Content");
                }
                return m_Content;
            }
            set => m_Content = value;
        }
        /// <summary>The visible area; without one, the child "Viewport" (carrying an Image), made when missing.</summary>
        public RectTransform viewport
        {
            get
            {
                if (m_Viewport == null && gameObject != null)
                {
                    var found = transform.Find("Viewport") as RectTransform;
                    if (found == null)
                    {
                        found = NewChild(transform, "Viewport");
                        found.anchorMin = Vector2.zero; found.anchorMax = Vector2.one; found.sizeDelta = Vector2.zero;
                        found.gameObject.AddComponent<Image>();
                    }
                    m_Viewport = found;
                }
                return m_Viewport;
            }
            set => m_Viewport = value;
        }
        static RectTransform FindDeep(Transform t, string name)
        {
            foreach (Transform c in t)
            {
                if (c.gameObject.name == name) return c as RectTransform;
                var d = FindDeep(c, name);
                if (d != null) return d;
            }
            return null;
        }
        static RectTransform NewChild(Transform parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }
        public float elasticity { get => m_Elasticity; set => m_Elasticity = value; }
        public bool inertia { get => m_Inertia; set => m_Inertia = value; }
        public float decelerationRate { get => m_DecelerationRate; set => m_DecelerationRate = value; }
        public float scrollSensitivity { get => m_ScrollSensitivity; set => m_ScrollSensitivity = value; }
        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        /// <summary>0..1 per axis: 0 is the left / bottom end, 1 the right / top end.</summary>
        public Vector2 normalizedPosition
        {
            get => new Vector2(NormalizedPosition(0), NormalizedPosition(1));
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }
        public float horizontalNormalizedPosition { get => NormalizedPosition(0); set => SetNormalizedPosition(value, 0); }
        public float verticalNormalizedPosition { get => NormalizedPosition(1); set => SetNormalizedPosition(value, 1); }
        /// <summary>The held position, but, as Unity computes it from the bounds, content no larger than the
        /// viewport on the axis reports 1 when the viewport's lower edge lies beyond the content's, else 0.</summary>
        float NormalizedPosition(int axis)
        {
            var view = viewport != null ? viewport : (RectTransform)transform;
            var c = content;
            if (c == null || c.rect.size[axis] > view.rect.size[axis]) return m_NormalizedPosition[axis];
            float contentMin = c.localPosition[axis] + c.rect.min[axis]; // the content sits in the viewport, unscaled
            return view.rect.min[axis] > contentMin ? 1f : 0f;
        }
        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_MovementType != MovementType.Unrestricted) value = Mathf.Clamp01(value);
            m_NormalizedPosition[axis] = value;
        }

        public virtual void StopMovement() => m_Velocity = Vector2.zero;

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Velocity = Vector2.zero;
        }
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            m_Dragging = true;
        }
        /// <summary>Moves the position with the pointer when the content is larger than the viewport.</summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            var view = (viewport != null ? viewport : (RectTransform)transform).rect.size;
            var size = content.rect.size;
            var d = eventData.delta;
            if (m_Horizontal && size.x > view.x) SetNormalizedPosition(m_NormalizedPosition.x - d.x / (size.x - view.x), 0);
            if (m_Vertical && size.y > view.y) SetNormalizedPosition(m_NormalizedPosition.y - d.y / (size.y - view.y), 1);
            float dt = Time.unscaledDeltaTime > 0 ? Time.unscaledDeltaTime : 1f / 60f;
            if (m_Inertia) m_Velocity = new Vector2(m_Horizontal ? d.x / dt : 0f, m_Vertical ? d.y / dt : 0f);
        }
        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Dragging = false;
        }
        public virtual void OnScroll(PointerEventData data) { }

        protected virtual void LateUpdate()
        {
            if (!m_Dragging && m_Velocity != Vector2.zero)
            {
                if (!m_Inertia) m_Velocity = Vector2.zero;
                else
                {
                    m_Velocity *= Mathf.Pow(m_DecelerationRate, Time.unscaledDeltaTime);
                    if (m_Velocity.magnitude < 1f) m_Velocity = Vector2.zero;
                }
            }
            // As Unity's, the content's layout is rebuilt before its bounds are read.
            if (content.GetComponent<ContentSizeFitter>() is ContentSizeFitter fitter && fitter.enabled)
            {
                fitter.SetLayoutHorizontal();
                fitter.SetLayoutVertical();
            }
            var position = normalizedPosition;
            // As Unity's first layout after enabling changes the bounds, the first LateUpdate reports the position.
            // Compared exactly: Unity compares the content position in pixels, where a change this approximate
            // equality of normalized values would miss (1 to 0.999999) still shows.
            if (!m_Reported || !position.Equals(m_PrevPosition))
            {
                m_Reported = true;
                m_PrevPosition = position;
                m_OnValueChanged.Invoke(position);
            }
        }

        protected override void OnDisable() { m_Dragging = false; m_Velocity = Vector2.zero; base.OnDisable(); }
    }
}
