/*
 * Sets up the board-tracing mod when the game loads it and holds its configuration. Awake fills
 * the static Log and Settings first, so the Harmony patches, BoardGuide and the window can read
 * Plugin.Log and Plugin.Settings. It then applies the patches, registers the task-bar icon and
 * creates a persistent hidden object carrying TraceWindow. Settings binds each config entry once,
 * and Folder turns the ImageFolder entry into the folder actually read.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using PeldaDex.Shared;
using UnityEngine;

namespace TraceOverlay
{
    /// <summary>
    /// A guide for drawing straight onto a board.
    ///
    /// While the player is at a chalkboard or whiteboard, a small window appears over
    /// the screen with a list of images. The one picked is drawn on top of the board, so
    /// the player can trace it.
    ///
    /// Nothing here is sent to anyone else. The images live on this computer.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "cylatec.ontogether.traceoverlay";
        public const string PluginName = "Trace Overlay";
        public const string PluginVersion = "0.2.4";

        /// <summary>
        /// Static so code with no reference to the plugin instance, such as BoardGuide's warning
        /// about an unreadable board, can reach it.
        /// </summary>
        internal static ManualLogSource Log;
        internal static Settings Settings;

        private GameObject _host;

        private void Awake()
        {
            Log = Logger;
            Settings = new Settings(Config);

            // With no argument, PatchAll applies every [HarmonyPatch] class in this assembly:
            // ActivateDrawingPatch, InputPatch and PaintPatch.
            new Harmony(PluginGuid).PatchAll();
            IconBar.Patch();
            // The icon gets delegates rather than values, so each call reads the current ShowIcon
            // and Enabled, and a click flips Enabled in the config itself.
            IconBar.Add(PluginName, Icon.Pixels, () => Settings.ShowIcon.Value, () => Settings.Enabled.Value,
                () => Settings.Enabled.Value = !Settings.Enabled.Value);

            _host = new GameObject("TraceOverlay");
            // HideAndDontSave keeps the host out of the hierarchy and scene saving, and
            // DontDestroyOnLoad keeps TraceWindow alive across scene changes.
            _host.hideFlags = HideFlags.HideAndDontSave;
            Object.DontDestroyOnLoad(_host);
            _host.AddComponent<TraceWindow>();

            Log.LogInfo($"{PluginName} {PluginVersion} loaded. Start drawing on a board to open it. Images folder: {Settings.Folder()}");
        }

        private void OnDestroy()
        {
            // Destroying the host also destroys the TraceWindow component on it.
            if (_host != null) Object.Destroy(_host);
        }
    }

    internal sealed class Settings
    {
        public readonly BepInEx.Configuration.ConfigEntry<bool> Enabled;
        public readonly BepInEx.Configuration.ConfigEntry<bool> ShowIcon;
        public readonly BepInEx.Configuration.ConfigEntry<string> ImageFolder;
        public readonly BepInEx.Configuration.ConfigEntry<string> LastImage;
        public readonly BepInEx.Configuration.ConfigEntry<float> Opacity;
        public readonly BepInEx.Configuration.ConfigEntry<bool> FillBoard;
        public readonly BepInEx.Configuration.ConfigEntry<bool> Collapsed;
        public readonly BepInEx.Configuration.ConfigEntry<int> VisibleRows;

        public Settings(BepInEx.Configuration.ConfigFile config)
        {
            Enabled = config.Bind("Guide", "Enabled", true,
                "Show the window and the guide picture while you draw on a chalkboard or whiteboard. " +
                "The mod's icon at the bottom-right switches this on and off, and it's remembered between games.");

            ImageFolder = config.Bind("Images", "ImageFolder", "",
                "Folder the image list reads .png and .jpg files from. Leave empty to use " +
                "Pictures\\On-Together\\Trace.");

            LastImage = config.Bind("Images", "LastImage", "",
                "The image shown last time. It comes back when you start drawing again.");

            // BepInEx keeps the value within 0.05 to 1, so the guide can be faint but never fully
            // invisible.
            Opacity = config.Bind("Guide", "Opacity", 0.4f,
                new BepInEx.Configuration.ConfigDescription("How see-through the guide image is. 1 is solid.", new BepInEx.Configuration.AcceptableValueRange<float>(0.05f, 1f)));

            FillBoard = config.Bind("Guide", "FillBoard", false,
                "Stretch the image to cover the whole board, cutting off the edges that don't fit. " +
                "When off, the whole image is shown and may leave empty bands at the sides.");

            Collapsed = config.Bind("Display", "Collapsed", false,
                "Shrink the window to one line so it covers less of the board.");

            // Values outside 3 to 15 are clamped into that range by BepInEx.
            VisibleRows = config.Bind("Display", "VisibleRows", 5,
                new BepInEx.Configuration.ConfigDescription("How many images the window shows before it scrolls.", new BepInEx.Configuration.AcceptableValueRange<int>(3, 15)));

            ShowIcon = config.Bind("Display", "ShowIcon", true,
                "Show a picture icon in the row of mod icons at the bottom-right, with a green dot while " +
                "Enabled is on. Clicking it switches Enabled.");
        }

        /// <summary>
        /// An empty or whitespace ImageFolder falls back to a Trace folder under the user's
        /// Pictures, for example Pictures/On-Together/Trace. Any other value is returned unchanged.
        /// </summary>
        public string Folder()
        {
            var folder = ImageFolder.Value;
            if (string.IsNullOrWhiteSpace(folder))
            {
                var pictures = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
                // Used when the system reports no Pictures folder (an empty path), so Path.Combine
                // still gets a real base directory.
                if (string.IsNullOrEmpty(pictures)) pictures = Application.persistentDataPath;
                folder = System.IO.Path.Combine(pictures, "On-Together", "Trace");
            }
            return folder;
        }
    }
}
