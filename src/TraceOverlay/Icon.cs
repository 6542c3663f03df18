using UnityEngine;

namespace TraceOverlay
{
    /// <summary>
    /// The task-bar icon's pixel art - 16x16, written as text so it can be edited
    /// without opening an image editor.
    /// </summary>
    internal static class Icon
    {
        // .... transparent      K outline     L paper      Y wood        N picture
        // D stand  G gold       S pencil      b grey
        public static readonly string[] Pixels =
        {
            "................",
            "KKKKKKKKKKKKKK..",
            "KLLLLLLLLLLLLK..",
            "KLLLLLLLLYYLLK..",
            "KLLLLLLLLYYLLK..",
            "KLLLLNLLLLLLLK..",
            "KLLLNNNLLLLLLK..",
            "KLLNNNNNLLNLLK.S",
            "KLNNNNNNNNNNLKSS",
            "KNNNNNNNNNNNNGG.",
            "KKKKKKKKKKKKYY..",
            "...........YY...",
            "..........YY....",
            ".........bb.....",
            ".........D......",
            "................",
        };
    }
}
