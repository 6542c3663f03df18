using HarmonyLib;
using UnityEngine;

namespace TraceOverlay
{
    /// <summary>
    /// Stops a stroke while the window is being used.
    ///
    /// Returning early means nothing is painted, and clearing the previous position
    /// means the next stroke doesn't draw back to wherever the pointer was left off.
    /// </summary>
    [HarmonyPatch(typeof(QuadPainterGPU), "Update")]
    internal static class PaintPatch
    {
        /// <summary>
        /// previousUV can't be reached directly; the field ref lets its x be written in place.
        /// </summary>
        private static readonly AccessTools.FieldRef<QuadPainterGPU, Vector2> PreviousUV
            = AccessTools.FieldRefAccess<QuadPainterGPU, Vector2>("previousUV");

        // Only for the board being painted on.
        private static bool Prefix(QuadPainterGPU __instance)
        {
            if (__instance.IsActive && TraceWindow.BlockPainting)
            {
                PreviousUV(__instance).x = -1f;
                // Skips the board's whole Update for this frame, not only the painting.
                return false;
            }
            return true;
        }
    }
}
