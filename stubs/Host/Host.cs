// The host: a stand-in for the game and the BepInEx loader. It builds a scene with a camera, an
// InputManager and two boards, loads the plug-in as BepInEx does, then takes the player's actions
// one a line from standard input and prints the screen after each.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
    public static QuadPainterGPU[] Boards;

    public static void Main()
    {
        Load();
        Console.Write(Show());
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            try { Console.Write(Do(line)); }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) { Console.WriteLine("unknown: " + line); }
        }
    }

    /// <summary>A new scene, the plug-in added as BepInEx adds it.</summary>
    public static void Load()
    {
        Engine.Reset();
        new GameObject("Main Camera", typeof(Camera)).transform.position = new Vector3(0f, 1.5f, -3f);
        new GameObject("InputManager", typeof(InputManager));
        // Board 2 stands to the right, turned towards the camera, and half as big again.
        Boards = new[] { Board(1, new Vector3(0f, 1.5f, 0f), Vector3.forward, 1f), Board(2, new Vector3(4f, 1.5f, 1f), new Vector3(1f, 0f, 1f), 1.5f) };
        new GameObject("BepInEx_Manager").AddComponent<TraceOverlay.Plugin>();
        Engine.Frame();
    }

    /// <summary>A 2 x 1 m quad, the picture upright, seen from its -z side.</summary>
    private static QuadPainterGPU Board(int n, Vector3 position, Vector3 facing, float scale)
    {
        var board = new GameObject("Board " + n, typeof(DrawingManager), typeof(QuadPainterGPU), typeof(MeshFilter));
        board.transform.SetPositionAndRotation(position, Quaternion.LookRotation(facing, Vector3.up));
        board.transform.localScale = Vector3.one * scale;
        board.GetComponent<MeshFilter>().sharedMesh = new Mesh
        {
            vertices = new[] { new Vector3(-1f, -0.5f, 0f), new Vector3(1f, -0.5f, 0f), new Vector3(-1f, 0.5f, 0f), new Vector3(1f, 0.5f, 0f) },
            uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) },
            triangles = new[] { 0, 2, 1, 2, 3, 1 },
        };
        return board.GetComponent<QuadPainterGPU>();
    }

    /// <summary>One action, the frame that takes it and one more that shows what it did; returns the screen.</summary>
    public static string Do(string line)
    {
        var words = line.Trim().Split(new[] { ' ' }, 2);
        var rest = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "draw":
                var board = Boards[int.Parse(rest) - 1];
                foreach (var b in Boards) b.IsActive = false;
                board.GetComponent<DrawingManager>().ActivateDrawing();
                break;
            case "leave": foreach (var b in Boards) b.IsActive = false; break;
            case "mouse":
                var xy = rest.Split(' ').Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
                Input.mousePosition = new Vector3(xy[0], xy[1], 0f);
                break;
            case "press": Input.leftButton = true; break;
            case "release": Input.leftButton = false; break;
            case "click": GUI.Click = rest; break;
            case "slide": GUI.Slide = float.Parse(rest, CultureInfo.InvariantCulture); break;
            default: return "unknown: " + line + "\n";
        }
        Engine.Frame();
        Engine.Frame();
        return Show();
    }

    /// <summary>The last frame's GUI, the guide and click blockers, the strokes and the game's button.</summary>
    public static string Show()
    {
        var screen = new StringBuilder(string.Concat(GUI.Lines.Select(l => l + "\n")));
        foreach (var canvas in UnityEngine.Object.FindObjectsOfType<Canvas>())
        {
            if (canvas.renderMode == RenderMode.WorldSpace)
            {
                var scale = canvas.transform.localScale.x;
                var image = canvas.gameObject.GetComponentInChildren<RawImage>();
                screen.AppendLine($"guide at {canvas.transform.position} facing {canvas.transform.forward}, board {((RectTransform)canvas.transform).sizeDelta * scale} m, " +
                    $"image {((RectTransform)image.transform).sizeDelta * scale} m of {image.texture.width}x{image.texture.height} px, uv {image.uvRect}, alpha {image.color.a:F2}");
            }
            else
            {
                var area = (RectTransform)canvas.gameObject.GetComponentInChildren<Image>().transform;
                screen.AppendLine($"{canvas.name} at {area.anchoredPosition} size {area.sizeDelta}");
            }
        }
        screen.AppendLine(string.Join(", ", Boards.Select(b => $"{b.name}: {b.Strokes} strokes")));
        return screen.AppendLine("button held by the game: " + (InputManager.Instance.IsMouseButton0Down ? "true" : "false")).ToString();
    }
}
