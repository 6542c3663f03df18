using System;
using HarmonyLib;

namespace TraceOverlay
{
    /// <summary>
    /// Clears the left mouse button's down state while the pointer is over the window,
    /// once per frame after the game has read its input.
    /// </summary>
    [HarmonyPatch(typeof(InputManager), "Update")]
    internal static class InputPatch
    {
        // the property's setter isn't reachable directly, so it's bound through reflection
        private static readonly Action<InputManager, bool> SetMouse0Down
            = (Action<InputManager, bool>)Delegate.CreateDelegate(
                typeof(Action<InputManager, bool>),
                AccessTools.PropertySetter(typeof(InputManager), nameof(InputManager.IsMouseButton0Down)));

        /// <summary>
        /// As a postfix, this runs after InputManager.Update has set the flag, so the game's own
        /// read doesn't overwrite the cleared value.
        /// </summary>
        private static void Postfix(InputManager __instance)
        {
            // Only the left button's down state is touched, and only while the pointer is over the
            // window.
            if (TraceWindow.IsMouseOver) SetMouse0Down(__instance, false);
        }
    }
}
