using UnityEngine;
using UnityEngine.UI;

namespace TraceOverlay
{
    /// <summary>
    /// Puts the chosen image onto the chalkboard or whiteboard the window is drawing on,
    /// on a world-space canvas of its own placed just in front of the board's surface.
    /// </summary>
    internal sealed class BoardGuide
    {
        /// <summary>
        /// The board is made of 1000 units to the metre; a canvas is measured in
        /// pixels instead, so the one on it is scaled down to line up.
        /// </summary>
        private const float UnitsPerMetre = 1000f;

        /// <summary>How far off the board's own surface the image sits, towards the
        /// camera. Too small loses to the board in the sort order; too big leaves the
        /// drawing's lines noticeably off the picture.</summary>
        private const float Lift = 0.005f;

        private GameObject _root;
        private RectTransform _imageRect;
        private RawImage _image;
        private QuadPainterGPU _board;
        private Vector2 _boardSize;        // metres
        /// <summary>
        /// False before the first Attach, after Destroy, or once Unity has destroyed either object.
        /// </summary>
        public bool HasBoard => _board != null && _root != null;

        /// <summary>Measured with the camera in place, because that's what says which side of the board it's on.</summary>
        public void Attach(QuadPainterGPU board, Vector3 cameraPosition)
        {
            // The canvas is made once and moved to whichever board is attached next.
            if (_root == null) Create();
            _board = board;

            // On failure, Measure still fills in values from the board's transform, so placement
            // carries on.
            if (!Measure(board, out var center, out var across, out var up))
            {
                Plugin.Log.LogWarning("Couldn't read the board's shape, so the guide may not line up. Board: " + board.name);
            }
            // These are the world lengths of one UV unit each way, which is the whole picture from
            // 0 to 1.
            _boardSize = new Vector2(across.magnitude, up.magnitude);

            var normal = Vector3.Cross(across, up).normalized;
            // Normalizing a zero vector gives zero, which happens when across and up are parallel
            // or empty.
            if (normal.sqrMagnitude < 0.5f) normal = board.transform.forward;                   // degenerate reading - trust the board's own orientation instead
            // The lift follows the camera, not the normal, so the image ends up on the viewer's
            // side whichever way the normal points.
            var towardCamera = (cameraPosition - center).normalized;

            var rect = (RectTransform)_root.transform;
            rect.SetPositionAndRotation(center + towardCamera * Lift, Quaternion.LookRotation(normal, up.normalized));
            // For example, a 2 x 1 board becomes a 2000 x 1000 canvas scaled by 0.001, which is
            // back to 2 x 1 in the world. The root has no parent, so localScale is its world
            // scale.
            rect.localScale = Vector3.one / UnitsPerMetre;
            rect.sizeDelta = _boardSize * UnitsPerMetre;

            // Kept on the board's layer so any camera whose culling mask draws the board draws the
            // guide too.
            _root.layer = board.gameObject.layer;
            _imageRect.gameObject.layer = board.gameObject.layer;
        }

        public void Show(Texture2D texture, float opacity, bool fillBoard)
        {
            if (!HasBoard || texture == null) { Hide(); return; }

            _image.texture = texture;
            _image.color = new Color(1, 1, 1, opacity);

            // A zero height falls back to 16:9 rather than dividing by zero.
            var boardAspect = _boardSize.y > 0 ? _boardSize.x / _boardSize.y : 16f / 9f;
            var imageAspect = (float)texture.width / texture.height;
            var boardPixels = _boardSize * UnitsPerMetre;

            if (fillBoard)
            {
                // Cover the whole board and crop the image's longer side: draw it on a
                // box sized like the board, with the excess cut off through the UVs.
                _imageRect.sizeDelta = boardPixels;
                // For example, a 2:1 image on a 4:3 board keeps 1.333 / 2 = 0.667 of its width,
                // giving a uvRect of (0.167, 0, 0.667, 1).
                _image.uvRect = imageAspect > boardAspect
                    ? Centered(boardAspect / imageAspect, 1f)
                    : Centered(1f, imageAspect / boardAspect);
            }
            else
            {
                // Fit the whole image, so nothing of it is hidden: draw it on a box of
                // its own shape and let the board show through around it.
                _imageRect.sizeDelta = imageAspect > boardAspect
                    ? new Vector2(boardPixels.x, boardPixels.x / imageAspect)
                    : new Vector2(boardPixels.y * imageAspect, boardPixels.y);
                // For example, a 4:3 image on a 2000 x 1000 board is limited by height and comes
                // out 1333 x 1000.
                _image.uvRect = new Rect(0, 0, 1, 1);
            }

            if (!_root.activeSelf) _root.SetActive(true);
        }

        public void Hide()
        {
            if (_root != null && _root.activeSelf) _root.SetActive(false);
        }

        public void Destroy()
        {
            if (_root != null) Object.Destroy(_root);
            // Nulled so HasBoard turns false and the next Attach builds a new canvas.
            _root = null;
            _board = null;
        }

        private void Create()
        {
            _root = new GameObject("TraceOverlay Guide", typeof(RectTransform));
            Object.DontDestroyOnLoad(_root);

            var canvas = _root.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;

            var holder = new GameObject("Image", typeof(RectTransform), typeof(CanvasRenderer), typeof(RawImage));
            holder.transform.SetParent(_root.transform, false);
            _imageRect = (RectTransform)holder.transform;
            // A centred anchor and pivot keep the image in the middle as sizeDelta changes, so fit
            // mode leaves equal bands on both sides.
            _imageRect.anchorMin = new Vector2(0.5f, 0.5f);
            _imageRect.anchorMax = new Vector2(0.5f, 0.5f);
            _imageRect.pivot = new Vector2(0.5f, 0.5f);
            _imageRect.anchoredPosition = Vector2.zero;

            _image = holder.GetComponent<RawImage>();
            _image.raycastTarget = false;     // the board still needs to receive the fingertip

            _root.SetActive(false);
        }

        /// <summary>
        /// Takes a UV window of the given size from the middle. For example, a width of 0.5 starts
        /// at x 0.25.
        /// </summary>
        private static Rect Centered(float width, float height) =>
            new Rect((1 - width) / 2f, (1 - height) / 2f, width, height);

        // ===== measuring the board ==============================================

        /// <summary>
        /// Finds where the board's painted surface actually is, and which way its
        /// picture runs, by reading it off the board's own mesh.
        /// Returns false when there's no readable mesh.
        /// </summary>
        private static bool Measure(QuadPainterGPU board, out Vector3 center, out Vector3 across, out Vector3 up)
        {
            var t = board.transform;
            var mesh = MeshOf(board);
            if (mesh != null && mesh.isReadable)
            {
                var verts = mesh.vertices;
                var uvs = mesh.uv;
                var tris = mesh.triangles;

                // The first triangle whose UVs span both directions is enough to say how
                // the picture lies: solve for the mesh directions of one UV unit along
                // the picture's width and height, then step to the UV centre.
                for (var i = 0; i + 2 < tris.Length && uvs.Length == verts.Length; i += 3)
                {
                    int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    var e1 = verts[b] - verts[a];
                    var e2 = verts[c] - verts[a];
                    var d1 = uvs[b] - uvs[a];
                    var d2 = uvs[c] - uvs[a];
                    float det = d1.x * d2.y - d2.x * d1.y;
                    // A near-zero determinant means the triangle's UVs lie on a line and can't
                    // give two directions.
                    if (Mathf.Abs(det) < 1e-6f) continue;

                    // Cramer's rule for e1 = u*d1.x + v*d1.y and e2 = u*d2.x + v*d2.y. With d1 =
                    // (1,0) and d2 = (0,1), u = e1 and v = e2.
                    var u = (e1 * d2.y - e2 * d1.y) / det;
                    var v = (e2 * d1.x - e1 * d2.x) / det;
                    // Steps from vertex a's UV to UV (0.5, 0.5). For example, from UV (0,0) that
                    // is half of u plus half of v.
                    var origin = verts[a] + u * (0.5f - uvs[a].x) + v * (0.5f - uvs[a].y);

                    center = t.TransformPoint(origin);
                    // TransformVector applies scale as well, so these are world lengths.
                    across = t.TransformVector(u);
                    up = t.TransformVector(v);
                    // Otherwise the next triangle is tried.
                    if (across.sqrMagnitude > 1e-8f && up.sqrMagnitude > 1e-8f) return true;
                }
            }

            // Falls back to the transform as if the board were one local unit each way, facing
            // along its own axes.
            center = t.position;
            across = t.TransformVector(Vector3.right);
            up = t.TransformVector(Vector3.up);
            return false;
        }

        private static Mesh MeshOf(QuadPainterGPU board)
        {
            var filter = board.GetComponent<MeshFilter>();
            // The collider's mesh is returned even if unreadable; Measure checks isReadable before
            // using it.
            if (filter != null && filter.sharedMesh != null && filter.sharedMesh.isReadable) return filter.sharedMesh;
            var collider = board.GetComponent<MeshCollider>();
            return collider != null ? collider.sharedMesh : null;   // fallback: the collider's mesh
        }
    }
}
