/*
 * Each test plays the plug-in through text commands to Host.Do and asserts on three things: the
 * screen text Host.Do returns, the saved config file, and the engine's objects. Load gives every
 * test its own temp folder holding a config file, whose ImageFolder points at an images subfolder,
 * and copies of the chosen pictures. It makes that folder current before Host.Load, so the plug-in
 * finds the config written there. The guide's state is read from its one "guide at" line. Dispose
 * clears the scene, lets go of the button and deletes the folder, so no state reaches the next
 * test.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine's state is static, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TraceOverlay.Tests
{
    /// <summary>The jobs of JOBS.md, played on the host's scene as a player would.</summary>
    public sealed class PluginTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets its own folder.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("trace").FullName;
        private string Images => Path.Combine(_dir, "images");
        /// <summary>
        /// This is read when used, so each assertion sees the file as it was last saved.
        /// </summary>
        private string Config => File.ReadAllText(Path.Combine(_dir, "BepInEx/config", Plugin.PluginGuid + ".cfg"));

        /// <summary>Writes the config and the images folder, loads the host and draws on board 1.</summary>
        private string Load(string config, params string[] pictures)
        {
            Directory.CreateDirectory(Path.Combine(_dir, "BepInEx/config"));
            // ImageFolder goes first under [Images], so the caller's text can open further
            // sections below it.
            File.WriteAllText(Path.Combine(_dir, "BepInEx/config", Plugin.PluginGuid + ".cfg"), $"[Images]\nImageFolder = {Images}\n{config}");
            Directory.CreateDirectory(Images);
            foreach (var p in pictures) File.Copy(Path.Combine(AppContext.BaseDirectory, "data", p), Path.Combine(Images, p));
            // This must come before Host.Load, because the stub plug-in base resolves its config
            // path against the current folder.
            Environment.CurrentDirectory = _dir;
            Host.Load();
            return Host.Do("draw 1");
        }

        /// <summary>
        /// It gives null when no guide line is shown, which the tests use to assert that the guide
        /// is hidden.
        /// </summary>
        private static string Guide(string screen) => screen.Split('\n').FirstOrDefault(l => l.StartsWith("guide at"));

        public void Dispose()
        {
            // Every object is destroyed so the next test starts from an empty scene, and the
            // button is let go so a held press does not carry over.
            Engine.Reset();
            Input.leftButton = false;
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void LoadsAndUnloads()
        {
            // The stub log writes to the console, so the console is captured around Load.
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            Load("", "cat.png");
            Console.SetOut(console);
            Assert.Contains("[Info   :Trace Overlay] Trace Overlay 0.2.4 loaded. Start drawing on a board to open it. Images folder: " + Images, log.ToString());
            Assert.Contains("## How see-through the guide image is. 1 is solid.\n# Default value: 0.4\n", Config);

            Host.Do("click cat.png");
            var guide = GameObject.Find("TraceOverlay Guide");
            var blocker = GameObject.Find("TraceOverlay ClickBlocker");
            var texture = guide.GetComponentInChildren<UnityEngine.UI.RawImage>().texture;
            // Destroying the manager object must take down the plug-in's objects, the guide, the
            // blocker and the guide's texture. These were fetched beforehand, so the null checks
            // rely on a destroyed Object equalling null.
            UnityEngine.Object.Destroy(GameObject.Find("BepInEx_Manager"));
            Assert.True(GameObject.Find("TraceOverlay") == null && guide == null && blocker == null && texture == null);
        }

        [Fact]
        public void SettingsAreReadBackWithinRangesAndTheFolderDefaults()
        {
            // Read-back values pass through the entries' ranges: Opacity 2 comes back as 1, and
            // VisibleRows 1 comes back as 3.
            Load("[Guide]\nEnabled = false\nOpacity = 2\n[Display]\nVisibleRows = 1\n");
            Assert.False(Plugin.Settings.Enabled.Value);
            Assert.Equal(1f, Plugin.Settings.Opacity.Value);
            Assert.Equal(3, Plugin.Settings.VisibleRows.Value);

            // A blank folder setting makes Folder() fall back. With no Pictures folder under HOME
            // it uses the persistent data path, and once Pictures exists it uses a folder inside
            // it; HOME is restored afterwards.
            Plugin.Settings.ImageFolder.Value = " ";
            var home = Environment.GetEnvironmentVariable("HOME");
            Environment.SetEnvironmentVariable("HOME", _dir);
            try
            {
                Assert.Equal(Path.Combine(Application.persistentDataPath, "On-Together/Trace"), Plugin.Settings.Folder());
                Directory.CreateDirectory(Path.Combine(_dir, "Pictures"));
                Assert.Equal(Path.Combine(_dir, "Pictures/On-Together/Trace"), Plugin.Settings.Folder());
            }
            finally { Environment.SetEnvironmentVariable("HOME", home); }
        }

        [Fact]
        public void WindowListsPicturesWhileDrawing()
        {
            // An empty images folder is shown as a label naming the folder in place of a list.
            Assert.Contains("label No .png or .jpg images in " + Images, Load(""));
            // Empty files are enough here: only .png and .jpg are listed, and cat.png comes before
            // dog.jpg even though it was written after it.
            foreach (var file in new[] { "dog.jpg", "cat.png", "notes.txt" }) File.WriteAllText(Path.Combine(Images, file), "");
            // Leaving and drawing again rescans the folder, so the new files appear.
            Host.Do("leave");
            Assert.Contains("toggle [ ] cat.png\ntoggle [ ] dog.jpg\nlabel Opacity", Host.Do("draw 1"));
            // Once the player leaves the board, no window is drawn.
            Assert.DoesNotContain("window", Host.Do("leave"));
            // A folder removed between visits reads as empty rather than as an error.
            Directory.Delete(Images, true);
            Assert.Contains("label No .png or .jpg images in " + Images, Host.Do("draw 1"));
        }

        [Fact]
        public void PickedPictureLiesOnTheBoardAndComesBack()
        {
            Load("", "cat.png");
            // 4:3 on a 2 x 1 m board: as high as the board, a hair in front of it on the camera's side.
            Assert.Equal("guide at (0.00, 1.50, -0.00) facing (0.00, 0.00, 1.00), board (2.00, 1.00) m, image (1.33, 1.00) m of 40x30 px, uv (0.00, 0.00, 1.00, 1.00), alpha 0.40",
                Guide(Host.Do("click cat.png")));
            // Board 2 is turned and half as big again.
            Assert.Matches(@"^guide at \(4.00, 1.50, 1.00\) facing \(0.71, -?0.00, 0.71\), board \(3.00, 1.50\) m", Guide(Host.Do("draw 2")));
            Assert.Null(Guide(Host.Do("leave")));
            // A second host load must put the last picture back on board 1.
            Host.Load();
            Assert.StartsWith("guide at (0.00, 1.50, -0.00)", Guide(Host.Do("draw 1")));
        }

        [Fact]
        public void OpacityAndFillShowAtOnceAndAreSaved()
        {
            Load("", "cat.png");
            Host.Do("click cat.png");
            // The slider value shows in the guide's alpha on the same frame.
            Assert.EndsWith("alpha 0.80", Guide(Host.Do("slide 0.8")));
            // 4:3 covering 2:1 keeps the middle (4 / 3) / 2 = 0.67 of its height.
            Assert.Contains("image (2.00, 1.00) m of 40x30 px, uv (0.00, 0.17, 1.00, 0.67)", Guide(Host.Do("click Fill board")));
            // Both changes are in the file at once, because the stub saves on every Value set.
            Assert.Contains("Opacity = 0.8\n", Config);
            Assert.Contains("FillBoard = true", Config);
        }

        [Fact]
        public void WidePictureIsScaledDownAndFitsOrFillsByItsWidth()
        {
            Load("", "wide.png");
            // 3200 x 400 is halved; 8:1 on 2:1 is as wide as the board.
            Assert.Contains("image (2.00, 0.25) m of 1600x200 px, uv (0.00, 0.00, 1.00, 1.00)", Guide(Host.Do("click wide.png")));
            // Filling by height keeps the middle of the width: 2:1 over 8:1 keeps 0.25, starting
            // at (1 - 0.25) / 2 = 0.375, which is shown as 0.38.
            Assert.Contains("uv (0.38, 0.00, 0.25, 1.00)", Guide(Host.Do("click Fill board")));
        }

        [Fact]
        public void BoardWithoutAMeshIsMeasuredByItsTransform()
        {
            Load("", "cat.png");
            // This board has no MeshFilter, so its size has to come from its scale (3 by 2) and
            // its place from its position.
            var bare = new GameObject("Bare", typeof(DrawingManager), typeof(QuadPainterGPU));
            bare.transform.position = new Vector3(1f, 2f, 3f);
            bare.transform.localScale = new Vector3(3f, 2f, 1f);
            // Drawing is started directly on this board, not through a host command.
            bare.GetComponent<DrawingManager>().ActivateDrawing();
            Assert.StartsWith("guide at (1.00, 2.00, 3.00) facing (0.00, 0.00, 1.00), board (3.00, 2.00) m", Guide(Host.Do("click cat.png")));
        }

        [Fact]
        public void CollapseShrinksTheWindowToOneLine()
        {
            // Seven rows give a scroll height of 154, which is 22 per row.
            Assert.Contains("scroll height 154", Load("[Display]\nVisibleRows = 7\n", "cat.png"));
            var screen = Host.Do("click -");
            // Collapsed, the blocker is one 22-high line with the same top as the open window:
            // 1038 + 22 = 1060 = 862 + 198.
            Assert.Contains("TraceOverlay ClickBlocker at (20.00, 1038.00) size (260.00, 22.00)", screen);
            Assert.DoesNotContain("cat.png", screen);
            Assert.Contains("Collapsed = true", Config);
            Assert.Contains("cat.png", Host.Do("click +"));
        }

        [Fact]
        public void BadPictureIsNamedAndTheGuideStays()
        {
            Load("", "cat.png", "bad.png", "wide.png");
            // The guide line is kept so the test can check that neither failure changes it.
            var guide = Guide(Host.Do("click cat.png"));
            var screen = Host.Do("click bad.png");
            Assert.Contains("label bad.png isn't a .png or .jpg the game can read", screen);
            Assert.Equal(guide, Guide(screen));
            // wide.png is still listed from load time, so clicking it after deletion shows the
            // file error in a label.
            File.Delete(Path.Combine(Images, "wide.png"));
            screen = Host.Do("click wide.png");
            Assert.Contains("label Could not find file", screen);
            Assert.Equal(guide, Guide(screen));
        }

        [Fact]
        public void PressOnTheWindowPaintsNothing()
        {
            Load("", "cat.png");
            // Pointer y counts up from the bottom, so 1000 falls inside the window's 862 to 1060.
            Host.Do("mouse 100 1000");
            var screen = Host.Do("press");
            Assert.Contains("TraceOverlay ClickBlocker at (20.00, 862.00) size (260.00, 198.00)", screen);
            // The press lands on the window, so the game never holds the button and no stroke is
            // made.
            Assert.Contains("Board 1: 0 strokes, Board 2: 0 strokes\nbutton held by the game: false", screen);
            // Dragged off the window, the press is the game's again, but still paints nothing.
            Assert.Contains("Board 1: 0 strokes, Board 2: 0 strokes\nbutton held by the game: true", Host.Do("mouse 900 500"));
            Host.Do("release");
            // After a release, a fresh press off the window paints one stroke on board 1.
            Assert.Contains("Board 1: 1 strokes", Host.Do("press"));
        }

        [Fact]
        public void IconSwitchesEnabled()
        {
            Load("", "cat.png");
            Assert.Contains("button Trace Overlay (1892.00, 1052.00, 24.00, 24.00)\ntexture on", Host.Do("click cat.png"));
            // Clicking the icon turns Enabled off, which removes the window, the icon's texture
            // and the guide, and saves the setting; a second click brings the guide back.
            var screen = Host.Do("click Trace Overlay");
            Assert.DoesNotContain("window", screen);
            Assert.DoesNotContain("texture on", screen);
            Assert.Null(Guide(screen));
            Assert.Contains("Enabled = false", Config);
            Assert.NotNull(Guide(Host.Do("click Trace Overlay")));

            // At y-up 10, the pointer is 1070 from the top, inside the icon's 1052 to 1076, and
            // 1900 lies inside 1892 to 1916, so the press hits the icon and the game does not get
            // the button.
            Host.Do("mouse 1900 10");
            Assert.Contains("button held by the game: false", Host.Do("press"));
            // Once ShowIcon is off, the icon button is gone from the next screen.
            Plugin.Settings.ShowIcon.Value = false;
            Assert.DoesNotContain("button Trace Overlay", Host.Do("release"));
        }
    }
}
