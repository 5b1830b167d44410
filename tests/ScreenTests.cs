using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using System.Text.RegularExpressions;

using BuildConfiguration;

using Host;

using UnityEngine;

using Xunit;

namespace Tests
{
    /// <summary>
    /// What the phone's screen shows over the camera, from the start command: the onboarding
    /// tutorial and its help button, the seeking overlay, texts from the localization table, the
    /// analytics events, and the printable marker with its hint.
    /// </summary>
    public class ScreenTests
    {
        [Fact]
        public void TheTutorialHoldsTrackingBackStepsOpensTheMarkerLinksAndCanStayAwayOnTheNextStart()
        {
            string first, second;
            using (var run = new HostRun())
            {
                first = run.Play("track board on", "wait 1", "show", "tap NextButton", "show", "tap BackButton", "tap A4MarkerButton", "show",
                    "tap OpenMarkerButton", "tap BackButton", "tap USLetterMarkerButton", "tap OpenMarkerButton", "tap NextButton",
                    "tap DontShowOnStartupButton", "tap StartButton", "wait 0.5", "show", "wait 1", "show");
                second = run.Play("show", "wait 11", "show", "tap HelpButton", "wait 0.1", "show", "tap HaveMarkerButton", "show");
            }
            var shown = HostRun.Shown(first);
            Assert.Contains("WelcomeText: ", shown[0]);
            Assert.Contains("(the board is not in view)", shown[0]);
            Assert.Contains("CardText: ", shown[1]);
            Assert.DoesNotContain("WelcomeText", shown[1]);
            Assert.Contains("InfoPopupText: ", shown[2]);
            Assert.Contains("OpenURL http://www.markers.example/wp-content/uploads/2018/06/Magic_Chess_Markers_A4_Format.pdf\n", first);
            Assert.Contains("OpenURL http://www.markers.example/wp-content/uploads/2018/06/Magic_Chess_Markers_US_Letter.pdf\n", first);
            Assert.DoesNotContain("StartText", shown[3]);
            Assert.Contains("SeekingHint: Found!", shown[3]);
            Assert.Contains("8 rnbqkbnr", shown[3]);
            Assert.DoesNotContain("Seeking", shown[4]);

            var again = HostRun.Shown(second);
            Assert.DoesNotContain("WelcomeText", again[0]);
            Assert.DoesNotContain("HelpButton", again[0]);
            Assert.Contains("HelpButtonText: ?", again[1]);
            Assert.Contains("WelcomeText: ", again[2]);
            Assert.DoesNotContain("HelpButton", again[2]);
            Assert.Contains("StartText: ", again[3]);
        }

        [Fact]
        public void TheHelpButtonStaysAwayWhileAMarkerIsSeen()
        {
            string seen;
            using (var run = new HostRun())
                seen = run.Play("tap HaveMarkerButton", "tap StartButton", "track settings on", "wait 11", "show");
            Assert.DoesNotContain("HelpButton", HostRun.Shown(seen)[0]);
        }

        [Fact]
        public void OnScreenTextsComeFromTheLocalizationTableInEnglishWhereItHasNoColumnForThePhonesLanguage()
        {
            string output;
            using (var run = new HostRun())
                output = run.Play(new Dictionary<string, string> { { "GAME_LANGUAGE", "German" } }, "tap NextButton", "show");
            string shown = HostRun.Shown(output)[0];
            Assert.Contains("CardText: Pick up the card to control | the chess pieces\n", shown);
            Assert.Contains("BackButtonText: Back\n", shown);
            Assert.Contains("SeekingImageText: Seeking the image...\n", shown);
            Assert.Contains("GetPrintableImageButtonText: Get printable image\n", shown);
        }

        [Fact]
        public void ButtonsSwitchesTheTutorialTheNetworkAndTheTimeInEachModeReachAnalytics()
        {
            string output;
            using (var run = new HostRun())
            {
                output = run.Play(new Dictionary<string, string> { { "GAME_CHECKIP", "on" } },
                    "tap HaveMarkerButton", "tap StartButton", "track board on", "wait 4", "track settings on", "wait 3", "track card on",
                    "press UndoButton", "wait 1", "flip WhiteHintsToggle on", "wait 1", "partner join", "wait 2", "partner leave", "wait 1", "quit");
            }
            Assert.Contains("Analytics: Tutorial tutorial_action=Already have a marker\n", output);
            Assert.Contains("Analytics: Tutorial tutorial_action=Finished\n", output);
            Assert.Contains("Analytics: Network network_action=Joined room\n", output);
            Assert.Contains("Analytics: Button clicked button_name=UndoButton\n", output);
            Assert.Contains("Analytics: Switch flipped switch_name=WhiteHintsToggle, state=ON\n", output);
            Assert.Contains("Analytics: Network network_action=Photon player connected\n", output);
            Assert.Contains("Analytics: Network network_action=Photon player disconnected\n", output);
            Assert.Matches("Analytics: Modes mode_name=singleplayer, mode_time=1\\.0\\d*\n", output);
            Assert.Matches("Analytics: Modes mode_name=multiplayer, mode_time=2\\.0\\d*\n", output);
        }

        [Fact]
        public void ThePrintableMarkerIsSavedToDownloadsWithAHintAndBackClosesIt()
        {
            string output, file;
            byte[] png;
            using (var run = new HostRun())
            {
                output = run.Play("tap GetPrintableImageButton", "show", "back", "show", "wait 3", "show");
                file = Path.Combine(run.DataPath, "storage", "Download", "printable-image.png");
                png = File.ReadAllBytes(file);
            }
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, png.Take(4));
            var shown = HostRun.Shown(output);
            Assert.Contains("HintText: Image saved to \"" + file + "\"\n", shown[0]);
            Assert.Contains("ClosePrintableImageButtonText: Close", shown[0]);
            Assert.DoesNotContain("ClosePrintableImageButton", shown[1]);
            Assert.Contains("HintText: ", shown[1]);
            Assert.DoesNotContain("HintText", shown[2]);
        }

        [Fact]
        public void TheReleasedGameHidesTheDebugTools()
        {
            string output;
            using (var run = new HostRun())
                output = run.Play("wait 2", "show", "tap DebugButton");
            Assert.DoesNotContain("Debug", HostRun.Shown(output)[0]);
            Assert.DoesNotContain("FPSCounter", HostRun.Shown(output)[0]);
            Assert.Contains("? no on-screen button DebugButton", output);
        }
    }

    /// <summary>
    /// The debug tools of a developer's build, which only test code makes (Scene.DebugBuild): the
    /// panel's buttons, the status label and the frame counter.
    /// </summary>
    [Collection("Board")]
    public class DebugToolsTests
    {
        [Fact]
        public void TheDebugPanelSwitchesAdsShowsTheLogScalesTheBoardSkipsTimersAndClearsData()
        {
            if (GameInProcess.InOwnContext(this))
                return;
            using (var game = new GameInProcess(true))
            {
                string output = game.Play("checkip on", "tap HaveMarkerButton", "tap DontShowOnStartupButton", "tap StartButton", "track board on", "wait 4",
                    "track settings on", "wait 3", "track card on", "show");
                Assert.Contains("DebugLabel: " + BuildConfig.VERSION + "; Network available; Server; Connected; 0:0; 127.0.; Multipl\n", output);
                Assert.Contains("FPSCounter: 20.0 ms (50 fps)\n", output);

                output = game.Play("tap AdsButton", "show");
                Assert.Contains("AdsButtonText: Enable Ads", output);
                Assert.False(DebugUI.debugAdsEnabled);
                output = game.Play("tap AdsButton", "show");
                Assert.Contains("AdsButtonText: Disable Ads", output);
                Assert.True(DebugUI.debugAdsEnabled);

                game.Play("tap Size150Button");
                Assert.Equal(1.5f, ChessboardTrackingHandler.Instance.ARHolder.transform.localScale.x);
                game.Play("tap Size40Button");
                Assert.Equal(0.4f, ChessboardTrackingHandler.Instance.ARHolder.transform.localScale.z);

                output = game.Play("tap ShowLogButton");
                Assert.Matches("Reporter: the last \\d+ log lines\n(.*\n)*Log: Analytics: Tutorial tutorial_action=Finished\n", output);

                var hidden = HostRun.Shown(game.Play("tap DebugButton", "show"))[0];
                Assert.DoesNotContain("AdsButton", hidden);
                Assert.Contains("DebugButtonText", hidden);
                Assert.Contains("AdsButtonText", game.Play("tap DebugButton", "show"));

                output = game.Play("press ShopButton", "wait 2", "press MagicWatchAdButton", "wait 14", "show", "tap SkipTimersButton", "wait 1", "show");
                Assert.Matches("MagicTimer: 14:5\\d\n", HostRun.Shown(output)[0]);
                Assert.Matches("MagicTimer: 00:0[34]\n", HostRun.Shown(output)[1]);

                Assert.Equal(1, PlayerPrefs.GetInt("SkipTutorial"));
                output = game.Play("tap ClearDataButton", "show");
                Assert.Contains("Magic state set to Default", output);
                Assert.DoesNotContain("MagicTimer", HostRun.Shown(output)[0]);
                Assert.Equal(0, PlayerPrefs.GetInt("SkipTutorial"));

                output = game.Play("tap AdFinishedButton");
                Assert.Contains("Advertisment shown: Finished", output);
            }
        }
    }

    /// <summary>
    /// One start of the game inside the test process, for what only test code may do or see: a
    /// developer's build, a part that nothing in the game calls placed beside the scene, the
    /// sounds played, the raised squares, the objects' state. The tests that use it, or the
    /// engine, share the "Board" collection and run one at a time.
    /// </summary>
    internal sealed class GameInProcess : IDisposable
    {
        private readonly StringWriter output = new StringWriter();
        private readonly Commands commands;
        private readonly HashSet<GameObject> heard = new HashSet<GameObject>();
        private readonly Transform soundManager;

        public Scene Scene { get; }

        /// <summary>The sounds played so far, by type, in order.</summary>
        public readonly List<string> Sounds = new List<string>();

        /// <summary>The data folder of every start in this process.</summary>
        public static string DataPath { get; } = Path.Combine(Path.GetTempPath(), "game-test-in-process-" + Environment.ProcessId);

        /// <summary>A start with an empty data folder, or the next start on the data of the one before.</summary>
        public GameInProcess(bool debugBuild = false, bool nextStart = false)
        {
            if (!nextStart)
                Clean();
            AppContext.SetSwitch("System.Runtime.Serialization.EnableUnsafeBinaryFormatterSerialization", true);
            Application.version = BuildConfig.VERSION;
            Application.logMessageReceived += Log;
            Scene.DebugBuild = debugBuild;
            Scene = new Scene();
            Scene.Build();
            commands = new Commands(Scene, output);
            soundManager = Find("GameManagers").transform;
            EngineHost.FrameStarted += Listen;
        }

        /// <summary>
        /// Runs that method of the test (by default the calling one) in a load context of its own,
        /// where the game's statics are new, as in a process of its own: the scene can be built
        /// once there. Gives false when called from that context, where the test goes on.
        /// </summary>
        public static bool InOwnContext(object test, [CallerMemberName] string method = null)
        {
            if (AssemblyLoadContext.GetLoadContext(typeof(GameInProcess).Assembly) != AssemblyLoadContext.Default)
                return false;
            var context = new AssemblyLoadContext("start", true);
            try
            {
                // The formatter caches the types it met, so each context takes its own.
                Assembly tests = null;
                foreach (string name in new[] { "System.Runtime.Serialization.Formatters", "Assembly-CSharp", "host", "tests" })
                    tests = context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name + ".dll"));
                Type type = tests.GetType(test.GetType().FullName);
                using (context.EnterContextualReflection())
                    type.GetMethod(method).Invoke(Activator.CreateInstance(type), null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            finally
            {
                context.Unload();
            }
            return true;
        }

        /// <summary>
        /// A fresh engine whose data folder is the in-process one, emptied.
        /// </summary>
        public static void Clean()
        {
            EngineHost.Reset();
            if (Directory.Exists(DataPath))
                Directory.Delete(DataPath, true);
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
            Assert.Equal(DataPath, Application.persistentDataPath);
        }

        /// <summary>Runs the commands; gives what they and the game printed.</summary>
        public string Play(params string[] lines)
        {
            int start = output.GetStringBuilder().Length;
            foreach (string line in lines)
                commands.Run(line);
            Listen();
            return output.ToString().Substring(start);
        }

        /// <summary>The board as Board holds it, rank 8 first, ranks parted by '/'.</summary>
        public string Board
        {
            get { return string.Join("/", Scene.BoardText().Split('\n').Take(8).Select(rank => rank.Substring(2))); }
        }

        /// <summary>The squares whose cubes stand raised on the board.</summary>
        public string[] Raised()
        {
            var squares = new List<string>();
            foreach (Transform cube in Find("DefaultBoard").transform)
            {
                string name = cube.name;
                if (name.StartsWith("Cube") && cube.localPosition.y > -0.4f)
                    squares.Add("" + (char)('a' + name[4] - '0') + (char)(name[5] + 1));
            }
            squares.Sort(StringComparer.Ordinal);
            return squares.ToArray();
        }

        /// <summary>An object by its name, or by a path of names ("PlayerCard/Arrow": the first Arrow under PlayerCard).</summary>
        public GameObject Find(string path)
        {
            string[] names = path.Split('/');
            Transform found = EngineHost.AllObjects.First(go => go.name == names[0]).transform;
            foreach (string name in names.Skip(1))
                found = Descendant(found, name);
            return found.gameObject;
        }

        private static Transform Descendant(Transform parent, string name)
        {
            foreach (Transform child in parent)
            {
                Transform found = child.name == name ? child : Descendant(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>The command that holds the card that high above the control.</summary>
        public string Above(string control, float height)
        {
            Vector3 position = Find(control).transform.position;
            return string.Format(CultureInfo.InvariantCulture, "card {0} {1} {2}", position.x, position.y + height, position.z);
        }

        private void Log(string condition, string stackTrace, LogType type)
        {
            output.WriteLine((type == LogType.Exception ? "Exception: " : type == LogType.Error ? "Error: " : "") + condition);
        }

        /// <summary>Each sound plays on an object of its own under the sound manager while it lasts.</summary>
        private void Listen()
        {
            foreach (Transform sound in soundManager)
            {
                if (sound.name.StartsWith("Sound ") && heard.Add(sound.gameObject))
                    Sounds.Add(sound.name.Substring(6));
            }
        }

        public void Dispose()
        {
            Scene.Quit();
            EngineHost.FrameStarted -= Listen;
            EngineHost.Reset();
            Application.logMessageReceived -= Log;
            Remove();
        }

        /// <summary>Removes the in-process data folder.</summary>
        public static void Remove()
        {
            try
            {
                if (Directory.Exists(DataPath))
                    Directory.Delete(DataPath, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
