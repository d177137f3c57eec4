// Stand-in for UnityEngine.UI's graphics (Graphic, MaskableGraphic, Image, RawImage, Text, VertexHelper):
// data-only components; nothing is drawn. CrossFadeAlpha/CrossFadeColor move the CanvasRenderer's values
// over time as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        Coroutine m_AlphaFade, m_ColorFade;

        public static Material defaultGraphicMaterial { get; } = new Material((Material)null) { name = "Default UI Material" };

        public virtual Color color { get => m_Color; set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => (RectTransform)transform;
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
        public Canvas canvas => GetComponentInParent<Canvas>();
        /// <summary>
        /// Always -1 in this stub. Unity reports the CanvasRenderer's absolute depth once the
        /// graphic has been drawn, and -1 only before that.
        /// </summary>
        public int depth => -1;
        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set { if (m_Material == value) return; m_Material = value; SetMaterialDirty(); } }
        public virtual Material materialForRendering => material;
        public virtual Texture mainTexture => null;

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        /// <summary>
        /// These three do nothing here. In Unity each one registers the graphic with the canvas
        /// update registry or the layout rebuilder and invokes the matching dirty callbacks, so
        /// here nothing is ever queued for a later Rebuild.
        /// </summary>
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        /// <summary>
        /// Empty here for every graphic, Image included, so nothing is resized. Unity's Image sizes
        /// its rect to the sprite's pixel size.
        /// </summary>
        public virtual void SetNativeSize() { }
        public virtual void Rebuild(CanvasUpdate update)
        {
            if (update != CanvasUpdate.PreRender) return;
            // The built mesh is thrown away when the helper is disposed. Unity hands it to the
            // CanvasRenderer and also updates the material during this step.
            using (var vh = new VertexHelper()) OnPopulateMesh(vh);
        }
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = rectTransform.rect;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), color, Vector2.zero);
            vh.AddVert(new Vector3(r.xMin, r.yMax), color, Vector2.up);
            vh.AddVert(new Vector3(r.xMax, r.yMax), color, Vector2.one);
            vh.AddVert(new Vector3(r.xMax, r.yMin), color, Vector2.right);
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
        /// <summary>
        /// The screen point and camera are ignored, so an enabled raycast target is hit anywhere.
        /// Unity's check also consults raycast filters, such as masks and alpha hit testing, on the
        /// graphic and its parents.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) => isActiveAndEnabled && raycastTarget;
        public void GraphicUpdateComplete() { }
        public void LayoutComplete() { }

        protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }

        /// <summary>Fades the CanvasRenderer's alpha (not color) to alpha over duration seconds.</summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            var cr = canvasRenderer;
            if (m_AlphaFade != null && m_AlphaFade.owner == this) StopCoroutine(m_AlphaFade);
            m_AlphaFade = null;
            if (duration <= 0f || !isActiveAndEnabled) { cr.SetAlpha(alpha); return; }
            float from = cr.GetAlpha();
            m_AlphaFade = StartCoroutine(Fade(duration, ignoreTimeScale, t => cr.SetAlpha(from + (alpha - from) * t)));
        }
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) =>
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha) return;
            var cr = canvasRenderer;
            var from = cr.GetColor();
            var to = new Color(useRGB ? targetColor.r : from.r, useRGB ? targetColor.g : from.g, useRGB ? targetColor.b : from.b, useAlpha ? targetColor.a : from.a);
            if (m_ColorFade != null && m_ColorFade.owner == this) StopCoroutine(m_ColorFade);
            m_ColorFade = null;
            if (duration <= 0f || !isActiveAndEnabled) { cr.SetColor(to); return; }
            m_ColorFade = StartCoroutine(Fade(duration, ignoreTimeScale, t => cr.SetColor(Color.Lerp(from, to, t))));
        }
        static IEnumerator Fade(float duration, bool ignoreTimeScale, Action<float> apply)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                apply(Mathf.Clamp01(elapsed / duration));
                yield return null;
            }
            apply(1f);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField] bool m_Maskable = true;
        public bool maskable { get => m_Maskable; set => m_Maskable = value; }
        public virtual void RecalculateClipping() { }
        public virtual void RecalculateMasking() { }
        public virtual void SetClipRect(Rect clipRect, bool validRect) { }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] Type m_Type = Type.Simple;
        [SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] float m_FillAmount = 1f;
        [SerializeField] bool m_FillClockwise = true;
        [SerializeField] int m_FillOrigin;
        [SerializeField] bool m_PreserveAspect;
        Sprite m_OverrideSprite;

        public Sprite sprite { get => m_Sprite; set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        /// <summary>Shown instead of sprite while set; reads back the sprite when unset.</summary>
        public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : sprite; set { m_OverrideSprite = value; SetAllDirty(); } }
        public Type type { get => m_Type; set => m_Type = value; }
        public FillMethod fillMethod { get => m_FillMethod; set => m_FillMethod = value; }
        public float fillAmount { get => m_FillAmount; set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
        public bool fillClockwise { get => m_FillClockwise; set => m_FillClockwise = value; }
        public int fillOrigin { get => m_FillOrigin; set => m_FillOrigin = value; }
        public bool fillCenter { get; set; } = true;
        public bool preserveAspect { get => m_PreserveAspect; set => m_PreserveAspect = value; }
        public float alphaHitTestMinimumThreshold { get; set; }
        public override Texture mainTexture => overrideSprite != null ? overrideSprite.texture : null;
        /// <summary>
        /// Both are fixed values here. Unity's Image reports whether the sprite has a border and
        /// derives pixelsPerUnit from the sprite and the canvas's reference pixels per unit.
        /// </summary>
        public bool hasBorder => false;
        public float pixelsPerUnit => 1f;
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);
        public Texture texture { get => m_Texture; set { if (m_Texture == value) return; m_Texture = value; SetAllDirty(); } }
        public Rect uvRect { get => m_UVRect; set => m_UVRect = value; }
        public override Texture mainTexture => m_Texture;
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] bool m_RichText = true;
        [SerializeField] float m_LineSpacing = 1f;

        public virtual string text
        {
            get => m_Text;
            set
            {
                if (string.IsNullOrEmpty(value)) { if (string.IsNullOrEmpty(m_Text)) return; m_Text = ""; SetVerticesDirty(); }
                else if (m_Text != value) { m_Text = value; SetVerticesDirty(); SetLayoutDirty(); }
            }
        }
        public Font font { get => m_Font; set { if (m_Font == value) return; m_Font = value; SetAllDirty(); } }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        public bool supportRichText { get => m_RichText; set => m_RichText = value; }
        public float lineSpacing { get => m_LineSpacing; set => m_LineSpacing = value; }
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public bool alignByGeometry { get; set; }
        /// <summary>A rough measure: half the font size per character, 1.2 font sizes per line.</summary>
        public virtual float preferredWidth
        {
            // Unity's Text measures the laid-out glyphs of its font instead.
            get { float w = 0; foreach (var line in (m_Text ?? "").Split('\n')) w = Math.Max(w, line.Length * m_FontSize * 0.5f); return w; }
        }
        public virtual float preferredHeight => (m_Text ?? "").Split('\n').Length * m_FontSize * 1.2f * m_LineSpacing;
        public override Texture mainTexture => null;
    }

    /// <summary>Collects a graphic's vertices and triangles.</summary>
    public class VertexHelper : IDisposable
    {
        readonly List<Vector3> m_Positions = new List<Vector3>();
        readonly List<Color> m_Colors = new List<Color>();
        readonly List<Vector2> m_Uv0 = new List<Vector2>();
        readonly List<int> m_Indices = new List<int>();

        public int currentVertCount => m_Positions.Count;
        public int currentIndexCount => m_Indices.Count;
        public void Clear() { m_Positions.Clear(); m_Colors.Clear(); m_Uv0.Clear(); m_Indices.Clear(); }
        public void AddVert(Vector3 position, Color color, Vector2 uv0) { m_Positions.Add(position); m_Colors.Add(color); m_Uv0.Add(uv0); }
        public void AddTriangle(int idx0, int idx1, int idx2) { m_Indices.Add(idx0); m_Indices.Add(idx1); m_Indices.Add(idx2); }
        public void Dispose() => Clear();
    }
}
