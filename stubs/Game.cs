// Stand-in for the game's three classes that the plug-in patches. Not the game's code.
using System.Runtime.CompilerServices;
using UnityEngine;

public class DrawingManager : MonoBehaviour
{
    /// <summary>The player starts drawing on this board.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ActivateDrawing() => GetComponent<QuadPainterGPU>().IsActive = true;
}

public class QuadPainterGPU : MonoBehaviour
{
    public bool IsActive;
    /// <summary>Strokes painted so far; a stroke starts where previousUV.x is -1.</summary>
    public int Strokes;
    private Vector2 previousUV = new Vector2(-1f, -1f);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (IsActive && InputManager.Instance.IsMouseButton0Down)
        {
            if (previousUV.x < 0) Strokes++;
            previousUV = new Vector2(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height);
        }
        else previousUV.x = -1f;
    }
}

public class InputManager : MonoBehaviour
{
    public static InputManager Instance;
    public bool IsMouseButton0Down { get; private set; }

    private void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update() => IsMouseButton0Down = Input.GetMouseButton(0);
}
