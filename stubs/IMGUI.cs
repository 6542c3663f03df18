// Stand-in for Unity's IMGUI (GUI and GUILayout): nothing is drawn. Each control of a pass is a line
// in GUI.Lines; the host clicks one by its text, or moves the slider, for the next pass.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public static class GUI
    {
        public delegate void WindowFunction(int id);

        /// <summary>The controls of the last pass, one a line: kind, text or value, rect.</summary>
        public static readonly List<string> Lines = new List<string>();
        /// <summary>The text, or texture name, of the control the next pass clicks.</summary>
        public static string Click;
        /// <summary>The value the next pass gives the slider.</summary>
        public static float? Slide;

        internal static bool Control(string kind, string text, Rect? rect = null)
        {
            Lines.Add(kind + " " + text + (rect.HasValue ? " " + rect.Value : ""));
            return text == Click;
        }

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            Control("window", text, clientRect);
            func(id);
            return clientRect;
        }

        public static bool Button(Rect position, string text) => Control("button", text, position);
        public static bool Button(Rect position, Texture image) => Control("button", image.name, position);
        public static void DrawTexture(Rect position, Texture image) => Control("texture", image.name, position);
        public static void DragWindow(Rect position) { }
    }

    public sealed class GUILayoutOption
    {
        internal string Text;
    }

    public static class GUILayout
    {
        public static GUILayoutOption Height(float height) =>
            new GUILayoutOption { Text = "height " + height.ToString(CultureInfo.InvariantCulture) };

        public static void Label(string text) => GUI.Control("label", text);
        public static bool Toggle(bool value, string text) => GUI.Control(value ? "toggle [x]" : "toggle [ ]", text) ? !value : value;

        public static float HorizontalSlider(float value, float leftValue, float rightValue)
        {
            GUI.Control("slider", value.ToString("F2", CultureInfo.InvariantCulture));
            return GUI.Slide.HasValue ? Math.Clamp(GUI.Slide.Value, leftValue, rightValue) : value;
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            GUI.Control("scroll", string.Join(" ", options.Select(o => o.Text)));
            return scrollPosition;
        }

        public static void EndScrollView() { }
    }
}
