// Stand-in for TextMesh Pro's text components and assets (TMP_Text, TextMeshProUGUI, TMP_FontAsset, and the
// text info that ForceMeshUpdate builds): data-only; the "mesh" is one quad per visible character laid out
// left to right at half the font size per character, lines 1.2 font sizes apart, from the rect's top left.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public class TMP_Asset : ScriptableObject
    {
        public Material material;
    }

    /// <summary>A blank font asset: it has every character.</summary>
    public class TMP_FontAsset : TMP_Asset
    {
        /// <summary>
        /// Every character is reported present, and missingCharacters is always empty. A real
        /// TMP_FontAsset looks each character up in its character table and reports the ones it
        /// lacks.
        /// </summary>
        public bool HasCharacter(char character) => true;
        public bool HasCharacters(string text) => true;
        public bool HasCharacters(string text, out List<char> missingCharacters)
        {
            missingCharacters = new List<char>();
            return true;
        }
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public int lineNumber;
        public int pageNumber;
        public int materialReferenceIndex;
        public int vertexIndex;
        public bool isVisible;
        public float pointSize;
        public float baseLine, ascender, descender;
        public float xAdvance;
        public Vector3 bottomLeft, topLeft, topRight, bottomRight;
        public Color32 color;
        public FontStyles style;
    }

    public struct TMP_MeshInfo
    {
        public Vector3[] vertices;
        public Color32[] colors32;
        public Vector2[] uvs0;
        public int[] triangles;
        public int vertexCount;
    }

    [Serializable]
    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int spriteCount;
        public int spaceCount;
        public int wordCount;
        public int lineCount;
        public int pageCount = 1;
        public int materialCount = 1;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[] { new TMP_MeshInfo { vertices = new Vector3[0], colors32 = new Color32[0], uvs0 = new Vector2[0], triangles = new int[0] } };
        public TMP_TextInfo() { }
        public TMP_TextInfo(TMP_Text textComponent) { this.textComponent = textComponent; }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        /// <summary>
        /// Anything between angle brackets is removed as a tag. TMP strips only the tags it
        /// recognizes and shows any other bracketed text as it is.
        /// </summary>
        static readonly Regex Tags = new Regex("<[^<>]*>");

        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected Material m_fontMaterial;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected bool m_enableWordWrapping = true;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;
        TMP_TextInfo m_textInfo;

        /// <summary>Setting it marks the mesh for rebuilding (ForceMeshUpdate rebuilds at once).</summary>
        public virtual string text
        {
            get => m_text;
            set { if (m_text == value) return; m_text = value ?? ""; havePropertiesChanged = true; SetVerticesDirty(); SetLayoutDirty(); }
        }
        public void SetText(string sourceText) => text = sourceText;
        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;
        public void SetText(string sourceText, float arg0) => text = Format(sourceText, arg0);
        public void SetText(string sourceText, float arg0, float arg1) => text = Format(sourceText, arg0, arg1);
        public void SetText(string sourceText, float arg0, float arg1, float arg2) => text = Format(sourceText, arg0, arg1, arg2);
        public void SetText(System.Text.StringBuilder sourceText) => text = sourceText?.ToString();
        /// <summary>TMP's "{0}" / "{0:2}" placeholders (the number after the colon is the decimals).</summary>
        static string Format(string s, params float[] args) =>
            Regex.Replace(s ?? "", @"\{(\d)(?::(\d))?\}", m =>
            {
                int i = m.Groups[1].Value[0] - '0';
                if (i >= args.Length) return m.Value;
                return m.Groups[2].Success ? args[i].ToString("F" + m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture)
                                           : args[i].ToString(System.Globalization.CultureInfo.InvariantCulture);
            });

        public bool havePropertiesChanged { get; set; }
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }
        public float fontSize { get => m_fontSize; set { m_fontSize = value; havePropertiesChanged = true; } }
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get => m_enableAutoSizing; set => m_enableAutoSizing = value; }
        public bool enableWordWrapping { get => m_enableWordWrapping; set => m_enableWordWrapping = value; }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
        public bool richText { get => m_isRichText; set { m_isRichText = value; havePropertiesChanged = true; } }
        public int maxVisibleCharacters { get => m_maxVisibleCharacters; set => m_maxVisibleCharacters = value; }
        public float characterSpacing { get; set; }
        public float lineSpacing { get; set; }
        public bool raycastTargetText { get => raycastTarget; set => raycastTarget = value; }
        public TMP_FontAsset font { get => m_fontAsset; set { if (m_fontAsset == value) return; m_fontAsset = value; havePropertiesChanged = true; SetAllDirty(); } }
        /// <summary>The material in use: the one set, else the font's.</summary>
        public virtual Material fontMaterial { get => m_fontMaterial != null ? m_fontMaterial : m_fontAsset != null ? m_fontAsset.material : null; set { m_fontMaterial = value; SetMaterialDirty(); } }
        public virtual Material fontSharedMaterial { get => fontMaterial; set => fontMaterial = value; }
        /// <summary>The text without rich-text tags.</summary>
        public string GetParsedText() => m_isRichText ? Tags.Replace(m_text ?? "", "") : m_text ?? "";

        public TMP_TextInfo textInfo { get { if (m_textInfo == null || havePropertiesChanged || m_textInfo.textComponent != this) ForceMeshUpdate(); return m_textInfo; } }
        /// <summary>
        /// Sizes use the same fixed measures as ForceMeshUpdate: half the font size per character
        /// and 1.2 font sizes per line. TMP measures the font's real glyphs instead.
        /// </summary>
        public float preferredWidth { get { float w = 0; foreach (var l in GetParsedText().Split('\n')) w = Math.Max(w, l.Length * m_fontSize * 0.5f); return w; } }
        public float preferredHeight => GetParsedText().Split('\n').Length * m_fontSize * 1.2f;
        /// <summary>
        /// Always false here, since no text is ever fitted to the rect. In TMP it is true when the
        /// text does not fit its rect.
        /// </summary>
        public bool isTextOverflowing => false;

        /// <summary>Builds textInfo from the text: one character entry per parsed character, a quad for each visible one.</summary>
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            var parsed = GetParsedText();
            var info = new TMP_TextInfo(this);
            var chars = new TMP_CharacterInfo[parsed.Length];
            var r = rectTransform.rect;
            // Every character advances half the font size, and lines break only at '\n'.
            // enableWordWrapping, enableAutoSizing, characterSpacing and lineSpacing have no
            // effect on this layout. TMP takes each glyph's metrics from the font and wraps lines
            // to the rect's width.
            float advance = m_fontSize * 0.5f, lineHeight = m_fontSize * 1.2f;
            float x = r.xMin, baseLine = r.yMax - m_fontSize;
            int line = 0, visible = 0, spaces = 0, words = 0;
            bool inWord = false;
            for (int i = 0; i < parsed.Length; i++)
            {
                char c = parsed[i];
                var ci = new TMP_CharacterInfo
                {
                    character = c, index = i, lineNumber = line, pointSize = m_fontSize, style = m_fontStyle, color = color,
                    baseLine = baseLine, ascender = baseLine + m_fontSize * 0.8f, descender = baseLine - m_fontSize * 0.2f,
                    isVisible = !char.IsWhiteSpace(c) && i < m_maxVisibleCharacters, xAdvance = x + advance,
                };
                ci.bottomLeft = new Vector3(x, ci.descender); ci.topLeft = new Vector3(x, ci.ascender);
                ci.topRight = new Vector3(x + advance, ci.ascender); ci.bottomRight = new Vector3(x + advance, ci.descender);
                if (ci.isVisible) ci.vertexIndex = 4 * visible++;
                if (char.IsWhiteSpace(c)) { spaces++; inWord = false; } else if (!inWord) { words++; inWord = true; }
                chars[i] = ci;
                if (c == '\n') { line++; x = r.xMin; baseLine -= lineHeight; }
                else x += advance;
            }
            var verts = new Vector3[visible * 4];
            var colors = new Color32[visible * 4];
            var uvs = new Vector2[visible * 4];
            var tris = new int[visible * 6];
            foreach (var ci in chars)
            {
                if (!ci.isVisible) continue;
                int v = ci.vertexIndex;
                verts[v] = ci.bottomLeft; verts[v + 1] = ci.topLeft; verts[v + 2] = ci.topRight; verts[v + 3] = ci.bottomRight;
                uvs[v] = Vector2.zero; uvs[v + 1] = Vector2.up; uvs[v + 2] = Vector2.one; uvs[v + 3] = Vector2.right;
                for (int k = 0; k < 4; k++) colors[v + k] = ci.color;
                int t = v / 4 * 6;
                tris[t] = v; tris[t + 1] = v + 1; tris[t + 2] = v + 2; tris[t + 3] = v + 2; tris[t + 4] = v + 3; tris[t + 5] = v;
            }
            info.characterCount = parsed.Length;
            info.characterInfo = chars;
            info.spaceCount = spaces;
            info.wordCount = words;
            info.lineCount = parsed.Length == 0 ? 0 : line + 1;
            info.meshInfo = new[] { new TMP_MeshInfo { vertices = verts, colors32 = colors, uvs0 = uvs, triangles = tris, vertexCount = verts.Length } };
            m_textInfo = info;
            havePropertiesChanged = false;
        }
        /// <summary>Pushes the (possibly edited) textInfo vertices to the mesh: nothing to draw here.</summary>
        public virtual void UpdateVertexData() { }
        public virtual void UpdateMeshPadding() { }
        public Vector2 GetPreferredValues() => new Vector2(preferredWidth, preferredHeight);
        public Vector2 GetPreferredValues(string text)
        {
            float w = 0; var lines = (text ?? "").Split('\n');
            foreach (var l in lines) w = Math.Max(w, l.Length * m_fontSize * 0.5f);
            return new Vector2(w, lines.Length * m_fontSize * 1.2f);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
