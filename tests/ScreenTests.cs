using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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
        public void TheHelpButtonStaysAwayWhileAMarkerIsSeenAndLeavesWhenOneIsFound()
        {
            string seen, found;
            using (var run = new HostRun())
            {
                seen = run.Play("tap HaveMarkerButton", "tap StartButton", "track settings on", "wait 11", "show");
                found = run.Play("tap HaveMarkerButton", "tap StartButton", "wait 11", "show", "track board on", "wait 0.1", "show");
            }
            Assert.DoesNotContain("HelpButton", HostRun.Shown(seen)[0]);
            Assert.Contains("HelpButtonText: ?", HostRun.Shown(found)[0]);
            Assert.DoesNotContain("HelpButton", HostRun.Shown(found)[1]);
        }

        [Fact]
        public void OnScreenTextsComeFromTheLocalizationTable()
        {
            string output;
            using (var run = new HostRun())
                output = run.Play("tap NextButton", "show");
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
            GameInProcess.InOwnContext(typeof(DebugToolsTests), nameof(DebugPanel));
        }

        public static void DebugPanel()
        {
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

                output = game.Play("press ShopButton", "wait 2", "press MagicWatchAdButton", "wait 12", "show", "tap SkipTimersButton", "wait 1", "show");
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
    /// One start of the game inside the test process, for what only test code may do: a
    /// developer's build, or a part that nothing in the game calls placed beside the scene. The
    /// tests that use it, or the engine, share the "Board" collection and run one at a time.
    /// </summary>
    internal sealed class GameInProcess : IDisposable
    {
        private readonly StringWriter output = new StringWriter();
        private readonly Commands commands;

        public Scene Scene { get; }

        /// <summary>The data folder of every start in this process.</summary>
        public static string DataPath { get; } = Path.Combine(Path.GetTempPath(), "game-test-in-process-" + Environment.ProcessId);

        public GameInProcess(bool debugBuild = false)
        {
            Clean();
            AppContext.SetSwitch("System.Runtime.Serialization.EnableUnsafeBinaryFormatterSerialization", true);
            Application.version = BuildConfig.VERSION;
            Application.logMessageReceived += Log;
            Scene.DebugBuild = debugBuild;
            Scene = new Scene();
            Scene.Build();
            commands = new Commands(Scene, output);
        }

        /// <summary>
        /// Runs that static method of the tests in a load context of its own, where the game's
        /// statics are new, as in a process of its own: the scene can be built once there.
        /// </summary>
        public static void InOwnContext(Type type, string method)
        {
            var context = new AssemblyLoadContext("start", true);
            try
            {
                Assembly tests = null;
                foreach (string name in new[] { "Assembly-CSharp", "host", "tests" })
                    tests = context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name + ".dll"));
                using (context.EnterContextualReflection())
                    tests.GetType(type.FullName).GetMethod(method).Invoke(null, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            finally
            {
                context.Unload();
            }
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
            return output.ToString().Substring(start);
        }

        private void Log(string condition, string stackTrace, LogType type)
        {
            output.WriteLine((type == LogType.Exception ? "Exception: " : type == LogType.Error ? "Error: " : "") + condition);
        }

        public void Dispose()
        {
            Scene.Quit();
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
