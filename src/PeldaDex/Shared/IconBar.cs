using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace PeldaDex.Shared
{
    /// <summary>
    /// The row of plug-in icons at the bottom-right of the screen. Each icon is a button with
    /// a green dot while its plug-in is on; clicking it runs the plug-in's action.
    /// </summary>
    internal static class IconBar
    {
        /// <summary>One icon's side on screen, and the gap after it.</summary>
        private const float Size = 24f, Gap = 4f;

        /// <summary>The letters of the icons' pixel rows; '.' is transparent.</summary>
        private static readonly Dictionary<char, Color32> Palette = new Dictionary<char, Color32>
        {
            { 'K', new Color32(30, 30, 30, 255) }, { 'L', new Color32(245, 240, 225, 255) },
            { 'Y', new Color32(160, 110, 60, 255) }, { 'N', new Color32(70, 140, 200, 255) },
            { 'D', new Color32(90, 90, 90, 255) }, { 'G', new Color32(220, 180, 40, 255) },
            { 'S', new Color32(240, 200, 80, 255) }, { 'b', new Color32(150, 150, 150, 255) },
            { 'g', new Color32(40, 200, 60, 255) },
        };

        private sealed class Icon
        {
            public Texture2D Texture;
            public Func<bool> Shown, On;
            public Action Click;
        }

        private static readonly List<Icon> Icons = new List<Icon>();
        private static GameObject _host;
        private static ClickBlocker _blocker;
        private static Texture2D _dot;
        private static Rect _bar;
        private static readonly System.Reflection.MethodInfo SetMouse0Down =
            AccessTools.PropertySetter(typeof(InputManager), nameof(InputManager.IsMouseButton0Down));

        /// <summary>Sets the bar going: its host object, made once, and the patch that keeps clicks on it from the game.</summary>
        public static void Patch()
        {
            if (_host != null) return;
            _host = new GameObject("PeldaDex IconBar");
            _host.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(_host);
            _host.AddComponent<IconBarHost>();
            new Harmony("PeldaDex.Shared.IconBar").Patch(AccessTools.Method(typeof(InputManager), "Update"),
                postfix: new HarmonyMethod(typeof(IconBar), nameof(InputPostfix)));
        }

        /// <summary>
        /// Adds a plug-in's icon, or replaces the one of the same name. Rows are as Icon.Pixels
        /// writes them, the top row first.
        /// </summary>
        public static void Add(string name, string[] rows, Func<bool> shown, Func<bool> on, Action click)
        {
            Icons.RemoveAll(i => i.Texture.name == name);
            Icons.Add(new Icon { Texture = Draw(name, rows), Shown = shown, On = on, Click = click });
        }

        private static Texture2D Draw(string name, string[] rows)
        {
            var texture = new Texture2D(rows[0].Length, rows.Length, TextureFormat.RGBA32, false) { name = name };
            var pixels = new Color32[texture.width * texture.height];
            // A texture's row 0 is its bottom, so the last row is written first.
            for (var y = 0; y < texture.height; y++)
            for (var x = 0; x < texture.width; x++)
                Palette.TryGetValue(rows[texture.height - 1 - y][x], out pixels[y * texture.width + x]);
            texture.SetPixels32(pixels);
            texture.Apply(false, false);
            return texture;
        }

        public static void HostGUI(GameObject host)
        {
            if (host != _host) return;
            if (_blocker == null) _blocker = new ClickBlocker("PeldaDex IconBar ClickBlocker");
            if (_dot == null) _dot = Draw("on", new[] { "g" });

            var shown = Icons.Where(i => i.Shown()).ToArray();
            // For example, two icons on a 1920 x 1080 screen take x 1864 to 1920 and y 1052 to 1080.
            var width = shown.Length * (Size + Gap);
            _bar = new Rect(Screen.width - width, Screen.height - Size - Gap, width, Size + Gap);
            for (var n = 0; n < shown.Length; n++)
            {
                var rect = new Rect(_bar.x + n * (Size + Gap), _bar.y, Size, Size);
                if (GUI.Button(rect, shown[n].Texture)) shown[n].Click();
                if (shown[n].On()) GUI.DrawTexture(new Rect(rect.xMax - 7f, rect.yMax - 7f, 6f, 6f), _dot);
            }
            _blocker.Update(shown.Length > 0, _bar);
        }

        public static void HostDestroyed()
        {
            _blocker?.Destroy();
            _blocker = null;
            _host = null;
        }

        /// <summary>Clears the left button while the pointer is over the bar, after the game has read it.</summary>
        private static void InputPostfix(InputManager __instance)
        {
            if (_blocker != null && ClickBlocker.MouseIn(_bar))
                SetMouse0Down.Invoke(__instance, new object[] { false });
        }
    }
}
