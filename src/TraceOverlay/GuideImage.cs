using System;
using System.IO;
using UnityEngine;

namespace TraceOverlay
{
    /// <summary>
    /// Reads a .png or .jpg off disk and makes a texture of it for the guide.
    /// </summary>
    internal static class GuideImage
    {
        /// <summary>
        /// A texture past this costs memory without the pattern getting any easier to see.
        /// </summary>
        private const int MaxSize = 1600;

        public static Texture2D Load(string path, out string error)
        {
            error = null;
            // The 2x2 size is only a placeholder, because LoadImage replaces both size and
            // contents. A missing or unreadable file throws from ReadAllBytes rather than setting
            // error.
            var raw = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            if (!ImageConversion.LoadImage(raw, File.ReadAllBytes(path)))
            {
                // Freed here, otherwise a failed load would leave a texture behind.
                UnityEngine.Object.Destroy(raw);
                error = "isn't a .png or .jpg the game can read";
                return null;
            }

            // Images larger than MaxSize on either side are scaled down.
            var texture = raw.width > MaxSize || raw.height > MaxSize
                ? Shrink(raw)
                : raw;
            // The original is only freed when a shrunk copy replaced it.
            if (texture != raw) UnityEngine.Object.Destroy(raw);

            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Bilinear;
            texture.name = "TraceOverlay " + Path.GetFileName(path);
            return texture;
        }

        /// <summary>Nearest-pixel scaling to fit within MaxSize, with mipmaps.</summary>
        private static Texture2D Shrink(Texture2D source)
        {
            // For example, 3200 x 1800 gives a scale of 0.5, so the result is 1600 x 900.
            var scale = (float)MaxSize / Math.Max(source.width, source.height);
            // Max(1, ...) keeps very thin images valid. For example, 10000 x 3 would round its
            // height to 0.
            var w = Math.Max(1, Mathf.RoundToInt(source.width * scale));
            var h = Math.Max(1, Mathf.RoundToInt(source.height * scale));

            var pixels = source.GetPixels32();
            var result = new Color32[w * h];
            for (var y = 0; y < h; y++)
            {
                // each destination pixel takes the source pixel at its centre
                var y0 = Math.Min(source.height - 1, (int)((y + 0.5f) / scale));
                for (var x = 0; x < w; x++)
                {
                    var x0 = Math.Min(source.width - 1, (int)((x + 0.5f) / scale));
                    result[y * w + x] = pixels[y0 * source.width + x0];
                }
            }

            var texture = new Texture2D(w, h, TextureFormat.RGBA32, true);
            texture.SetPixels32(result);
            // This builds the mipmaps and drops the CPU-side copy, so the texture can't be read
            // back afterwards.
            texture.Apply(true, true);
            return texture;
        }
    }
}
