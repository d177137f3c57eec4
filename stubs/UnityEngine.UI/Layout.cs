// Stand-in for UnityEngine.UI's layout and canvas helpers: layout groups (nothing places children),
// LayoutElement, ContentSizeFitter (a preferred-size fit takes a vertical group's height when a ScrollRect
// rebuilds its content; LayoutRebuilder does nothing), RectMask2D, and CanvasScaler, which sets its root
// Canvas's scale factor from the screen size as Unity does.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        /// <summary>
        /// Both do nothing, so layout groups and size fitters never run on their own. Unity runs
        /// every layout controller under the root, either immediately or at the next canvas update.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        protected RectTransform rectTransform => (RectTransform)transform;
        /// <summary>
        /// The base here just reports the current rect size. Unity computes a group's preferred
        /// sizes from its children, padding and spacing.
        /// </summary>
        public virtual float preferredWidth => rectTransform.rect.width;
        public virtual float preferredHeight => rectTransform.rect.height;
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;
        [SerializeField] protected bool m_ChildScaleWidth;
        [SerializeField] protected bool m_ChildScaleHeight;
        [SerializeField] protected bool m_ReverseArrangement;
        public float spacing { get => m_Spacing; set => m_Spacing = value; }
        public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set => m_ChildForceExpandWidth = value; }
        public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set => m_ChildForceExpandHeight = value; }
        public bool childControlWidth { get => m_ChildControlWidth; set => m_ChildControlWidth = value; }
        public bool childControlHeight { get => m_ChildControlHeight; set => m_ChildControlHeight = value; }
        public bool childScaleWidth { get => m_ChildScaleWidth; set => m_ChildScaleWidth = value; }
        public bool childScaleHeight { get => m_ChildScaleHeight; set => m_ChildScaleHeight = value; }
        public bool reverseArrangement { get => m_ReverseArrangement; set => m_ReverseArrangement = value; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        /// <summary>The active children's heights and the spacing between them.</summary>
        public override float preferredHeight
        {
            get
            {
                float height = 0; int count = 0;
                foreach (Transform child in transform)
                    if (child.gameObject.activeSelf && child is RectTransform rt) { height += rt.rect.height; count++; }
                // This sums the children's current rect heights rather than their preferred
                // heights, and there is no padding. Children 30 and 50 high with spacing 10 give
                // 30 + 50 + 10 * 1 = 90.
                return height + m_Spacing * Math.Max(0, count - 1);
            }
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        [SerializeField] Corner m_StartCorner = Corner.UpperLeft;
        [SerializeField] Axis m_StartAxis = Axis.Horizontal;
        [SerializeField] Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] Vector2 m_Spacing = Vector2.zero;
        [SerializeField] Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] int m_ConstraintCount = 2;
        public Corner startCorner { get => m_StartCorner; set => m_StartCorner = value; }
        public Axis startAxis { get => m_StartAxis; set => m_StartAxis = value; }
        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
        public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }
        public Constraint constraint { get => m_Constraint; set => m_Constraint = value; }
        /// <summary>At least 1.</summary>
        public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Math.Max(1, value); }
    }

    public class LayoutElement : UIBehaviour
    {
        [SerializeField] bool m_IgnoreLayout;
        [SerializeField] float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1, m_FlexibleWidth = -1, m_FlexibleHeight = -1;
        [SerializeField] int m_LayoutPriority = 1;
        public virtual bool ignoreLayout { get => m_IgnoreLayout; set => m_IgnoreLayout = value; }
        public virtual float minWidth { get => m_MinWidth; set => m_MinWidth = value; }
        public virtual float minHeight { get => m_MinHeight; set => m_MinHeight = value; }
        public virtual float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
        public virtual float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
        public virtual float flexibleWidth { get => m_FlexibleWidth; set => m_FlexibleWidth = value; }
        public virtual float flexibleHeight { get => m_FlexibleHeight; set => m_FlexibleHeight = value; }
        public virtual int layoutPriority { get => m_LayoutPriority; set => m_LayoutPriority = value; }
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }
        [SerializeField] FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] FitMode m_VerticalFit = FitMode.Unconstrained;
        public FitMode horizontalFit { get => m_HorizontalFit; set => m_HorizontalFit = value; }
        public FitMode verticalFit { get => m_VerticalFit; set => m_VerticalFit = value; }
        /// <summary>A preferred-size fit takes the size that the layout group on the object prefers.</summary>
        public virtual void SetLayoutHorizontal() => Fit(RectTransform.Axis.Horizontal, m_HorizontalFit);
        public virtual void SetLayoutVertical() => Fit(RectTransform.Axis.Vertical, m_VerticalFit);
        void Fit(RectTransform.Axis axis, FitMode fit)
        {
            var group = GetComponent<LayoutGroup>();
            // Only a LayoutGroup on the object is read, and MinSize acts like Unconstrained. Unity
            // sizes the rect from whatever layout elements the object has, using their minimum or
            // preferred size.
            if (group == null || fit != FitMode.PreferredSize) return;
            ((RectTransform)transform).SetSizeWithCurrentAnchors(axis, axis == RectTransform.Axis.Vertical ? group.preferredHeight : group.preferredWidth);
        }
    }

    public class RectMask2D : UIBehaviour
    {
        [SerializeField] Vector4 m_Padding;
        public Vector4 padding { get => m_Padding; set => m_Padding = value; }
        public RectTransform rectTransform => (RectTransform)transform;
        /// <summary>The mask's rectangle in the space of the root canvas above it.</summary>
        public Rect canvasRect
        {
            get
            {
                var corners = new Vector3[4];
                rectTransform.GetWorldCorners(corners);
                var canvas = GetComponentInParent<Canvas>();
                Transform space = canvas != null ? canvas.rootCanvas.transform : null;
                Vector3 a = space != null ? space.InverseTransformPoint(corners[0]) : corners[0];
                Vector3 b = space != null ? space.InverseTransformPoint(corners[2]) : corners[2];
                return new Rect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Abs(b.x - a.x), Math.Abs(b.y - a.y));
            }
        }
        /// <summary>
        /// Every point counts as inside here, and PerformClipping does nothing. Unity's mask
        /// rejects points outside its rectangle, and its PerformClipping clips the child graphics.
        /// </summary>
        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => true;
        public virtual void PerformClipping() { }
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

        [SerializeField] ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] float m_ScaleFactor = 1f;
        [SerializeField] float m_ReferencePixelsPerUnit = 100f;
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [SerializeField] float m_MatchWidthOrHeight;

        public ScaleMode uiScaleMode { get => m_UiScaleMode; set => m_UiScaleMode = value; }
        public float scaleFactor { get => m_ScaleFactor; set => m_ScaleFactor = Math.Max(0.01f, value); }
        public float referencePixelsPerUnit { get => m_ReferencePixelsPerUnit; set => m_ReferencePixelsPerUnit = value; }
        public Vector2 referenceResolution
        {
            get => m_ReferenceResolution;
            set
            {
                const float min = 0.00001f;
                m_ReferenceResolution = new Vector2(Math.Abs(value.x) < min ? min * Math.Sign(value.x == 0 ? 1 : value.x) : value.x,
                                                    Math.Abs(value.y) < min ? min * Math.Sign(value.y == 0 ? 1 : value.y) : value.y);
            }
        }
        public ScreenMatchMode screenMatchMode { get => m_ScreenMatchMode; set => m_ScreenMatchMode = value; }
        /// <summary>0: match the width, 1: match the height (blended in log space).</summary>
        public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set => m_MatchWidthOrHeight = value; }

        protected override void OnEnable() { base.OnEnable(); Handle(); }
        protected virtual void Update() => Handle();

        /// <summary>Sets the root canvas's scale factor for the current screen.</summary>
        protected virtual void Handle()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas) return;
            float s = m_ScaleFactor;
            // ConstantPhysicalSize falls through to the plain scale factor here. Unity derives
            // that mode's factor from the screen DPI and the chosen physical unit.
            if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize)
            {
                float w = Screen.width / m_ReferenceResolution.x, h = Screen.height / m_ReferenceResolution.y;
                switch (m_ScreenMatchMode)
                {
                    case ScreenMatchMode.Expand: s = Math.Min(w, h); break;
                    case ScreenMatchMode.Shrink: s = Math.Max(w, h); break;
                    default: s = (float)Math.Pow(2, Mathf.Lerp((float)Math.Log(w, 2), (float)Math.Log(h, 2), m_MatchWidthOrHeight)); break;
                }
            }
            canvas.scaleFactor = s;
            canvas.referencePixelsPerUnit = m_ReferencePixelsPerUnit;
        }
    }
}
