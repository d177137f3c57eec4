// Stand-in for UniGif (GIF decoding into textures): reads the GIF's real header, size, frames, delays
// and loop count, and gives one blank Texture2D of the image size per frame (no pixels decoded);
// data that is no GIF gives one blank 8x8 texture, like the engine's error image.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class UniGif
{
    public class GifTexture
    {
        public Texture2D m_texture2d;
        public float m_delaySec;

        public GifTexture(Texture2D texture2d, float delaySec)
        {
            m_texture2d = texture2d;
            m_delaySec = delaySec;
        }
    }

    /// <summary>Decodes the bytes and calls back with the frames, the loop count (0: forever, -1: none) and the size.</summary>
    public static IEnumerator GetTextureListCoroutine(byte[] bytes, Action<List<GifTexture>, int, int, int> callback,
        FilterMode filterMode = FilterMode.Bilinear, TextureWrapMode wrapMode = TextureWrapMode.Clamp, bool debugLog = false)
    {
        yield return null;
        var frames = new List<GifTexture>();
        if (!Read(bytes, out int width, out int height, out int loopCount, out List<float> delays))
        {
            if (debugLog) Debug.LogWarning("UniGif: the data is no GIF.");
            frames.Add(new GifTexture(Blank(8, 8, filterMode, wrapMode), 0f));
            callback?.Invoke(frames, -1, 8, 8);
            yield break;
        }
        foreach (var d in delays) frames.Add(new GifTexture(Blank(width, height, filterMode, wrapMode), d));
        if (debugLog) Debug.Log($"UniGif: {frames.Count} frame(s) of {width}x{height}, loop {loopCount}.");
        callback?.Invoke(frames, loopCount, width, height);
    }

    static Texture2D Blank(int w, int h, FilterMode filterMode, TextureWrapMode wrapMode)
    {
        return new Texture2D(w, h, TextureFormat.ARGB32, false) { filterMode = filterMode, wrapMode = wrapMode };
    }

    /// <summary>Walks the GIF blocks: header, screen descriptor, extensions and image descriptors.</summary>
    static bool Read(byte[] b, out int width, out int height, out int loopCount, out List<float> delays)
    {
        width = height = 0; loopCount = -1; delays = new List<float>();
        if (b == null || b.Length < 13 || b[0] != 'G' || b[1] != 'I' || b[2] != 'F' || b[3] != '8'
            || (b[4] != '7' && b[4] != '9') || b[5] != 'a') return false;
        width = b[6] | (b[7] << 8);
        height = b[8] | (b[9] << 8);
        int flags = b[10];
        int p = 13;
        if ((flags & 0x80) != 0) p += 3 << ((flags & 7) + 1);
        float delay = 0f;
        while (p < b.Length)
        {
            int block = b[p++];
            if (block == 0x3B) break; // trailer
            if (block == 0x21) // extension
            {
                if (p >= b.Length) return false;
                int label = b[p++];
                if (label == 0xF9 && p + 4 < b.Length && b[p] >= 4) delay = (b[p + 2] | (b[p + 3] << 8)) / 100f;
                if (label == 0xFF && p + 11 < b.Length && b[p] == 11
                    && System.Text.Encoding.ASCII.GetString(b, p + 1, 11) == "NETSCAPE2.0" && p + 16 < b.Length && b[p + 12] >= 3)
                    loopCount = b[p + 14] | (b[p + 15] << 8);
                if (!SkipSubBlocks(b, ref p)) return false;
            }
            else if (block == 0x2C) // image descriptor
            {
                if (p + 9 > b.Length) return false;
                int iflags = b[p + 8];
                p += 9;
                if ((iflags & 0x80) != 0) p += 3 << ((iflags & 7) + 1);
                p++; // LZW minimum code size
                if (!SkipSubBlocks(b, ref p)) return false;
                delays.Add(delay);
                delay = 0f;
            }
            else return delays.Count > 0;
        }
        return width > 0 && height > 0 && delays.Count > 0;
    }

    static bool SkipSubBlocks(byte[] b, ref int p)
    {
        while (p < b.Length)
        {
            int size = b[p++];
            if (size == 0) return true;
            p += size;
        }
        return false;
    }
}
