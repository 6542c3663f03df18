using HarmonyLib;

namespace TraceOverlay
{
    /// <summary>
    /// Which board (if any) the player is painting on, which the window reads every frame.
    /// </summary>
    [HarmonyPatch(typeof(DrawingManager), "ActivateDrawing")]
    internal static class ActivateDrawingPatch
    {
        /// <summary>
        /// Runs after every ActivateDrawing, so the latest call's instance is the one kept.
        /// </summary>
        private static void Postfix(DrawingManager __instance) => TraceWindow.Drawing = __instance;
    }
}
