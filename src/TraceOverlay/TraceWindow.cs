using System;
using System.IO;
using System.Linq;
using PeldaDex.Shared;
using UnityEngine;

namespace TraceOverlay
{
    /// <summary>
    /// The window over the screen while the player draws on a board: the image list, the
    /// opacity slider and the fill switch. It puts the picked image on the board and keeps
    /// the board from painting while the window is used.
    /// </summary>
    internal sealed class TraceWindow : MonoBehaviour
    {
        private const int WindowId = 0x7472;
        private const float Width = 260f;
        /// <summary>One line of the window, the title bar included.</summary>
        private const float LineHeight = 22f;

        /// <summary>The board last drawn on, set by ActivateDrawingPatch.</summary>
        public static DrawingManager Drawing;

        private static bool _shown, _pressed;
        private static Rect _rect = new Rect(20f, 20f, Width, LineHeight);

        /// <summary>The window shows and the pointer is over it.</summary>
        public static bool IsMouseOver => _shown && ClickBlocker.MouseIn(_rect);

        /// <summary>The pointer is over the window, or a press that began on it is still held.</summary>
        public static bool BlockPainting => IsMouseOver || (_shown && _pressed);

        private readonly BoardGuide _guide = new BoardGuide();
        private ClickBlocker _blocker;
        private QuadPainterGPU _board;
        private string _folder, _picked, _message;
        private string[] _files = new string[0];
        private Texture2D _texture;
        private Vector2 _scroll;

        private void Awake() => _blocker = new ClickBlocker("TraceOverlay ClickBlocker");

        private void Update()
        {
            var settings = Plugin.Settings;
            var board = Drawing != null ? Drawing.GetComponent<QuadPainterGPU>() : null;
            var show = settings.Enabled.Value && board != null && board.IsActive;

            if (show && (!_shown || board != _board))
            {
                if (!_shown) List();
                _board = board;
                _guide.Attach(board, Camera.main.transform.position);
                if (_picked == null && _files.Contains(settings.LastImage.Value)) Pick(settings.LastImage.Value);
                else ShowGuide();
            }
            else if (!show && _shown) _guide.Hide();
            _shown = show;

            // Collapsed leaves the title bar alone. Open, for example, 5 rows make 5 + 4 lines:
            // the title, the list, the message, the opacity label and slider, and Fill board.
            _rect.height = settings.Collapsed.Value ? LineHeight : LineHeight * (settings.VisibleRows.Value + 4);

            if (Input.GetMouseButtonDown(0)) _pressed = IsMouseOver;
            if (!Input.GetMouseButton(0)) _pressed = false;
            _blocker.Update(_shown, _rect);
        }

        private void List()
        {
            _folder = Plugin.Settings.Folder();
            _files = Directory.Exists(_folder)
                ? Directory.GetFiles(_folder).Select(Path.GetFileName)
                    .Where(f => new[] { ".png", ".jpg" }.Contains(Path.GetExtension(f).ToLowerInvariant()))
                    .OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToArray()
                : new string[0];
        }

        /// <summary>A picture that can't be loaded is named in the window, and the guide stays as it was.</summary>
        private void Pick(string file)
        {
            try
            {
                var texture = GuideImage.Load(Path.Combine(_folder, file), out var error);
                if (texture == null)
                {
                    _message = file + " " + error;
                    return;
                }
                if (_texture != null) Destroy(_texture);
                _texture = texture;
            }
            catch (Exception e)
            {
                _message = e.Message;
                return;
            }
            _picked = file;
            _message = null;
            Plugin.Settings.LastImage.Value = file;
            ShowGuide();
        }

        private void ShowGuide() => _guide.Show(_texture, Plugin.Settings.Opacity.Value, Plugin.Settings.FillBoard.Value);

        private void OnGUI()
        {
            if (_shown) _rect = GUI.Window(WindowId, _rect, DrawWindow, Plugin.PluginName);
        }

        private void DrawWindow(int id)
        {
            var settings = Plugin.Settings;
            if (GUI.Button(new Rect(Width - 24f, 2f, 20f, LineHeight - 4f), settings.Collapsed.Value ? "+" : "-"))
                settings.Collapsed.Value = !settings.Collapsed.Value;

            if (!settings.Collapsed.Value)
            {
                // A missing folder lists nothing too.
                if (_files.Length == 0) GUILayout.Label("No .png or .jpg images in " + _folder);
                _scroll = GUILayout.BeginScrollView(_scroll, GUILayout.Height(settings.VisibleRows.Value * LineHeight));
                foreach (var file in _files)
                    if (GUILayout.Toggle(file == _picked, file) && file != _picked) Pick(file);
                GUILayout.EndScrollView();
                if (_message != null) GUILayout.Label(_message);

                GUILayout.Label("Opacity");
                var opacity = GUILayout.HorizontalSlider(settings.Opacity.Value, 0.05f, 1f);
                var fill = GUILayout.Toggle(settings.FillBoard.Value, "Fill board");
                if (opacity != settings.Opacity.Value || fill != settings.FillBoard.Value)
                {
                    settings.Opacity.Value = opacity;
                    settings.FillBoard.Value = fill;
                    ShowGuide();
                }
            }
            GUI.DragWindow(new Rect(0f, 0f, Width, LineHeight));
        }

        private void OnDestroy()
        {
            _blocker.Destroy();
            _guide.Destroy();
            if (_texture != null) Destroy(_texture);
            Drawing = null;
            _shown = _pressed = false;
        }
    }
}
