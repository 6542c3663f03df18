using UnityEngine;
using UnityEngine.UI;

namespace PeldaDex.Shared
{
    /// <summary>
    /// An invisible on-screen area that nothing underneath it can be clicked through.
    ///
    /// It needs to be a UI object: the game reads clicks with
    /// Cursor.lockState = CursorLockMode.Locked, which holds the real pointer at the
    /// middle of the screen and reports it as staying there. An IMGUI window can't
    /// survive that - the pointer is permanently "at" the middle of the screen, so
    /// a window parked somewhere else never takes the click and the game gets it
    /// instead. A Canvas works the other way round: the game receives the clicks
    /// and asks the Canvas what it's over, which is the middle of the screen rather
    /// than where the real pointer is, so the Canvas always knows about the click
    /// and can stop it going any further.
    /// </summary>
    internal sealed class ClickBlocker
    {
        private readonly GameObject _root;
        private readonly RectTransform _area;

        public ClickBlocker(string name)
        {
            _root = new GameObject(name);
            Object.DontDestroyOnLoad(_root);

            var canvas = _root.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // 32767 is the highest sorting order a canvas accepts, so no other overlay canvas
            // sorts above this one.
            canvas.sortingOrder = 32767;
            // Without a raycaster the UI never hit-tests this canvas, and the area would block
            // nothing.
            _root.AddComponent<GraphicRaycaster>();

            var area = new GameObject("Area", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            area.transform.SetParent(_root.transform, false);
            area.GetComponent<Image>().color = Color.clear;   // answers clicks but draws nothing
            _area = (RectTransform)area.transform;
            // Anchors and pivot at the bottom-left make anchoredPosition the area's lower-left
            // corner in screen pixels. No scaler is added, so one canvas unit is one pixel.
            _area.anchorMin = Vector2.zero;
            _area.anchorMax = Vector2.zero;
            _area.pivot = Vector2.zero;

            // Stays hidden until Update first shows it.
            _root.SetActive(false);
        }

        /// <summary>screenRect is in GUI coordinates, whose y runs down from the top;
        /// a canvas rect's y runs up from the bottom. Activation is what makes a
        /// canvas raise its level in the UI sorting, so only switching it on and off.</summary>
        public void Update(bool shown, Rect screenRect)
        {
            // Unity's == null is also true once the object has been destroyed, so calls after
            // Destroy do nothing.
            if (_root == null) return;

            if (shown)
            {
                // GUI y is flipped to canvas y. For example, a 100-high rect at GUI y 20 on a 1080
                // screen gets a bottom edge at 1080 - 120 = 960.
                _area.anchoredPosition = new Vector2(screenRect.x, Screen.height - screenRect.yMax);
                _area.sizeDelta = screenRect.size;
            }

            // While hidden, the area keeps its last position and size.
            if (_root.activeSelf != shown) _root.SetActive(shown);
        }

        public void Destroy()
        {
            if (_root != null) Object.Destroy(_root);
        }

        /// <summary>GUI coordinates, like screenRect above.</summary>
        public static bool MouseIn(Rect screenRect)
        {
            var m = Input.mousePosition;
            // Input.mousePosition's y runs up from the bottom, so it is flipped to match
            // screenRect.
            return screenRect.Contains(new Vector2(m.x, Screen.height - m.y));
        }
    }
}
