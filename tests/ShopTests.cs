/*
 * Drives the game host through scripted command lists and checks what it prints. Each test opens a
 * HostRun and plays the shared SHOP prefix, which tracks the board, settings and card and opens
 * the shop. The test's own commands follow, and the assertions read the shown pages, log lines,
 * probe lines and board strings parsed from the output. Settings builds each run's environment and
 * can load StartupHook into the host through DOTNET_STARTUP_HOOKS. The hook can make the store
 * pay, make the build a developer's, ask for a second skin, and print one probe line per skin
 * change. Probes collects those lines in order, so a test can compare a whole sequence of equips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using TMPro;

using UnityEngine;
using UnityEngine.Purchasing;

using Xunit;

namespace Tests
{
    /// <summary>
    /// The shop of themes from the start command: the themes with their states on two pages, buying
    /// (the store answers unpaid; a paid store only for these tests), equipping a theme on every
    /// part that takes it, a trial for a watched ad with the arm bringing its screen, and magic
    /// mode on that trial.
    /// </summary>
    public class ShopTests
    {
        /// <summary>
        /// Tracking is turned on for the board, then the settings, then the card, with waits
        /// between, and only then is the shop button pressed; every test's own commands run after
        /// this, so the shop is already open when they start.
        /// </summary>
        private static readonly string[] SHOP =
        {
            "tap HaveMarkerButton", "tap StartButton", "track board on", "wait 4", "track settings on", "wait 3",
            "track card on", "press ShopButton", "wait 2"
        };

        /// <summary>
        /// Presses the Magic ad button and waits long enough for the trial to be under way before
        /// the commands that follow it.
        /// </summary>
        private static readonly string[] MAGIC_TRIAL = { "press MagicWatchAdButton", "wait 14" };

        /// <summary>
        /// With the network; with StartupHook in the host's process, and then the store paid or the
        /// build a developer's when asked.
        /// </summary>
        private static Dictionary<string, string> Settings(bool hook = false, bool paid = false, bool debugBuild = false)
        {
            // Network access is on at the start; a test can still turn it off mid-run with the
            // checkip command.
            var settings = new Dictionary<string, string> { { "GAME_CHECKIP", "on" } };
            if (hook)
                settings["DOTNET_STARTUP_HOOKS"] = typeof(StartupHook).Assembly.Location;
            if (paid)
                settings[StartupHook.PAID] = "1";
            if (debugBuild)
                settings[StartupHook.DEBUG_BUILD] = "1";
            return settings;
        }

        /// <summary>
        /// Prepends SHOP, so the given commands run with the shop open; the restart checks call
        /// run.Play directly when they need a different prefix or none.
        /// </summary>
        private static string Play(HostRun run, Dictionary<string, string> settings, params string[] commands)
        {
            return run.Play(settings, SHOP.Concat(commands).ToArray());
        }

        /// <summary>
        /// Keeps the rest of each "[probe] " line in output order, e.g. "[probe] skin=Magic
        /// board=..." yields "skin=Magic board=..."; the list's length tells how many skin changes
        /// finished.
        /// </summary>
        private static List<string> Probes(string output)
        {
            return Regex.Matches(output, "\\[probe\\] (.*)").Select(m => m.Groups[1].Value).ToList();
        }

        [Fact]
        public void TheShopShowsEachThemeWithItsStateAndTurnsItsPage()
        {
            string output;
            using (var run = new HostRun())
                output = Play(run, Settings(), "show", "press FirstSideNextButton", "wait 2", "show");
            var pages = HostRun.Shown(output);
            // Default is owned from the start, so it carries an Equip label and no buy button,
            // while Magic offers both a price and an ad.
            Assert.Contains("DefaultName: Default\nDefaultEquipButtonLabel: Equip\n", pages[0]);
            Assert.DoesNotContain("DefaultBuy", pages[0]);
            Assert.Contains("MagicBuyButtonLabel: $1.99\nMagicWatchAdButtonLabel: Watch ad\n", pages[0]);
            Assert.Contains("HolographicName: Holographic\n", pages[0]);
            Assert.Contains("FirstSideBuyAllButtonLabel: BUY ALL $1.99", pages[0]);
            // Medieval and Clocks are on the second page only, and that page has no equip buttons
            // and no Default entry.
            Assert.DoesNotContain("Medieval", pages[0]);
            Assert.Contains("MedievalName: Medieval\nMedievalBuyButtonLabel: $1.99\nMedievalWatchAdButtonLabel: Watch ad\n", pages[1]);
            Assert.Contains("ClocksBuyButtonLabel: $1.99", pages[1]);
            Assert.DoesNotContain("EquipButton", pages[1]);
            Assert.DoesNotContain("Default", pages[1]);
        }

        [Fact]
        public void TheStoreLeavesABoughtThemeUnpaidAndWithoutNetworkTheCardAsksForIt()
        {
            string output;
            using (var run = new HostRun())
            {
                // A single buy and buy-all both reach the store, which reports them unpaid, so
                // ownership does not change; after checkip off, the Holographic buy press gets a
                // tooltip instead.
                output = Play(run, Settings(), "press MagicBuyButton", "wait 2", "press FirstSideBuyAllButton", "wait 2", "show",
                    "checkip off", "wait 5", "press HolographicBuyButton", "wait 1", "show");
            }
            Assert.Contains("purchase of theme_104 not paid", output);
            Assert.Contains("purchase of theme_105 not paid", output);
            // No state is ever set to Owned and no skin setting is logged, so an unpaid purchase
            // leaves the current theme in place.
            Assert.DoesNotContain("Owned", output);
            Assert.DoesNotContain("Skins:", output);
            var shown = HostRun.Shown(output);
            Assert.Contains("MagicBuyButtonLabel: $1.99", shown[0]);
            // The name theme_102 never appears in the output, and the second show carries the
            // internet tooltip left by the offline press.
            Assert.DoesNotContain("theme_102", output);
            Assert.Contains("Tooltip: Please turn on internet access in order to try or purchase a Collection", shown[1]);
        }

        [Fact]
        public void APaidThemeIsOwnedAndEquippedAndStaysOwned()
        {
            string bought, again;
            using (var run = new HostRun())
            {
                // The hook makes the store pay, so the purchase completes, sets Magic to Owned and
                // equips it within the 10-second wait.
                bought = Play(run, Settings(true, true), "press MagicBuyButton", "wait 10", "show");
                // A second run in the same HostRun, without paid and with only quit, still logs
                // Magic as Owned, so ownership is kept across runs rather than bought again.
                again = run.Play(Settings(true), "quit");
            }
            Assert.Contains("Magic state set to Owned", bought);
            // Single requires exactly one skin change: the purchase equips Magic once.
            Assert.StartsWith("skin=Magic ", Probes(bought).Single());
            Assert.Contains("MagicEquipButtonLabel: Equip", HostRun.Shown(bought)[0]);
            Assert.DoesNotContain("MagicBuy", HostRun.Shown(bought)[0]);
            Assert.Contains("Magic state set to Owned", again);
        }

        [Fact]
        public void AnEquippedThemeIsTakenByTheBoardPiecesArmGrabberAndBox()
        {
            string output;
            using (var run = new HostRun())
            {
                // Buy-all makes every theme equippable with the paid store, so each equip press
                // produces one probe; each 10-second wait lets a change finish before the next
                // press.
                output = Play(run, Settings(true, true), "press FirstSideBuyAllButton", "wait 3",
                    "press MagicEquipButton", "wait 10", "press HolographicEquipButton", "wait 10",
                    "press FirstSideNextButton", "wait 2", "press MedievalEquipButton", "wait 10",
                    "press SecondSideNextButton", "wait 2", "press HolographicEquipButton", "wait 10", "press DefaultEquipButton", "wait 10");
            }
            // Magic alone switches the card to MagicGrabberStrategy. Holographic changes the
            // board, piece material, arm shader and grabber. Medieval changes the board and piece
            // mesh, counts x = 25 as inside the board and uses its own top point. Going back to
            // Default restores every part.
            Assert.Equal(new[]
            {
                "skin=Magic board=DefaultBoard piece=pawnWhite_01/pawnWhite_01 arm=Arm grabber=Magnetclassic box=ButtonDefault0 text=ButtonTextDefault strategy=Magic card=MagicGrabberStrategy wide=False top=TopPoint",
                "skin=Holographic board=HolographicBoard piece=pawnWhite_01/pawnWhite_01Holographic arm=ArmHolographic grabber=Magnetholo box=ButtonHolographic0 text=ButtonTextHolographic strategy=Default card=DefaultGrabberStrategy wide=False top=TopPoint",
                "skin=Medieval board=MedievalBoard piece=pawnWhite_01Medieval/pawnWhite_01Medieval arm=Arm grabber=Magnetmedieval box=ButtonMedieval0 text=ButtonTextMedieval strategy=Default card=DefaultGrabberStrategy wide=True top=MedievalTopPoint",
                "skin=Holographic board=HolographicBoard piece=pawnWhite_01/pawnWhite_01Holographic arm=ArmHolographic grabber=Magnetholo box=ButtonHolographic0 text=ButtonTextHolographic strategy=Default card=DefaultGrabberStrategy wide=False top=TopPoint",
                "skin=Default board=DefaultBoard piece=pawnWhite_01/pawnWhite_01 arm=Arm grabber=Magnetclassic box=ButtonDefault0 text=ButtonTextDefault strategy=Default card=DefaultGrabberStrategy wide=False top=TopPoint"
            }, Probes(output));
            // One full reveal is logged for each of the five skin changes, matching the five
            // probes.
            Assert.Equal(5, Regex.Matches(output, "Playing full reveal").Count);
        }

        [Fact]
        public void AThemeAskedForWhileAnotherComesIsEquippedAfterIt()
        {
            string output;
            var settings = Settings(true, true);
            // When the Magic change starts, the hook asks for Holographic on the next frame; the
            // probes show Magic completing first and Holographic applied after it.
            settings[StartupHook.SECOND_SKIN] = "Holographic";
            using (var run = new HostRun())
                output = Play(run, settings, "press FirstSideBuyAllButton", "wait 3", "press MagicEquipButton", "wait 10");
            // Substring(5, IndexOf(' ') - 5) takes the skin name: in "skin=Magic board=..." the
            // first space is at index 10, giving the five characters from index 5, "Magic".
            Assert.Equal(new[] { "Magic", "Holographic" }, Probes(output).Select(probe => probe.Substring(5, probe.IndexOf(' ') - 5)));
        }

        [Fact]
        public void AWatchedAdGivesATrialThatPausesForAnotherThemeAndOutlastsARestart()
        {
            string first, second;
            using (var run = new HostRun())
            {
                // Ad skip makes the first watch report Skipped, so it gives no trial. The second
                // press shows the arm countdown 2 seconds later and the running trial 12 seconds
                // after that. Equipping Default then ends the trial display.
                first = Play(run, Settings(), "ad skip", "press MagicWatchAdButton", "wait 12", "show",
                    "press MagicWatchAdButton", "wait 2", "show", "wait 12", "show", "press DefaultEquipButton", "wait 10", "show");
                // A fresh run in the same HostRun opens the shop again; Magic shows Watch ad
                // first, yet after the press the timer reads 14:3x or 14:4x, below the 14:5x of a
                // new trial, so the trial outlasted the restart.
                second = run.Play(Settings(), SHOP.Concat(new[] { "show", "press MagicWatchAdButton", "wait 10", "show" }).ToArray());
            }
            var shown = HostRun.Shown(first);
            Assert.Contains("result: Skipped", first);
            Assert.Contains("MagicWatchAdButtonLabel: Watch ad", shown[0]);
            // Two seconds after the press, the arm's countdown reads 1, 2 or 3.
            Assert.Matches("PlayerArmCountdownSeconds: [123]\n", shown[1]);
            Assert.Matches("MagicTimer: 14:5\\d\n", shown[2]);
            Assert.DoesNotContain("MagicWatchAd", shown[2]);
            Assert.Contains("Skins:</color> Settings skin Magic", first);
            Assert.DoesNotContain("MagicTimer", shown[3]);
            Assert.Contains("MagicWatchAdButtonLabel: Watch ad", shown[3]);
            // The last skin setting logged is Default, so equipping it replaced the trial theme.
            Assert.Equal("Settings skin Default", Regex.Matches(first, "Settings skin \\w+").Last().Value);

            var again = HostRun.Shown(second);
            Assert.Contains("MagicWatchAdButtonLabel: Watch ad", again[0]);
            // No ad is played on the second run's press; the timer that follows comes from the
            // trial kept from the first run.
            Assert.DoesNotContain("[Ads stand-in]", second);
            Assert.Matches("MagicTimer: 14:[34]\\d\n", again[1]);
            Assert.Contains("Settings skin Magic", second);
        }

        [Fact]
        public void ARunOutTrialGivesBackTheLastThemeStillAllowedAndTheNextTrialIsShorter()
        {
            string output;
            using (var run = new HostRun())
            {
                // The third argument makes the hook mark the build as a developer's, whose
                // SkipTimersButton runs the trial timers down.
                output = Play(run, Settings(true, false, true), MAGIC_TRIAL.Concat(new[]
                {
                    "press HolographicWatchAdButton", "wait 16", "show", "tap SkipTimersButton", "wait 7", "show", "wait 10", "show",
                    "press MagicWatchAdButton", "wait 16", "show"
                }).ToArray());
            }
            var shown = HostRun.Shown(output);
            // Starting the Holographic trial pauses Magic's, so Magic's button reads Watch ad
            // again.
            Assert.Matches("HolographicTimer: 14:5\\d\n", shown[0]);
            Assert.Contains("MagicWatchAdButtonLabel: Watch ad", shown[0]);
            // Skipping ran the Holographic trial out, so Magic, the last theme still allowed, came
            // back with its own timer near zero.
            Assert.Matches("MagicTimer: 00:0\\d\n", shown[1]);
            Assert.Contains("HolographicWatchAdButtonLabel: Watch ad", shown[1]);
            // Ten more seconds ran Magic's trial out as well, leaving no trial timers on the page.
            Assert.Contains("MagicWatchAdButtonLabel: Watch ad", shown[2]);
            Assert.DoesNotContain("Timer:", shown[2]);
            // The next Magic trial starts near ten minutes (09:5x) instead of the 14:5x a first
            // trial shows.
            Assert.Matches("MagicTimer: 09:5\\d\n", shown[3]);
            // The probe order traces the test: Magic trial, Holographic trial, Magic back after
            // the skip, Default when Magic runs out, then the new Magic trial.
            Assert.Equal(new[] { "Magic", "Holographic", "Magic", "Default", "Magic" },
                Probes(output).Select(probe => probe.Substring(5, probe.IndexOf(' ') - 5)));
        }

        [Fact]
        public void OnAMagicTrialPiecesWalkToASquareStrikeAnEnemyDeadAndCancel()
        {
            string output;
            using (var run = new HostRun())
            {
                output = Play(run, Settings(), MAGIC_TRIAL.Concat(new[]
                {
                    "card e2 0.3", "card e2 0.1", "wait 1", "card e2 0.3", "show", "card e4 0.3", "card e4 0.02", "card e4 0.3", "show", "wait 5", "show",
                    "card d7 0.3", "card d7 0.1", "wait 1", "card d7 0.3", "card d5 0.3", "card d5 0.02", "card d5 0.3", "wait 5",
                    "card e4 0.3", "card e4 0.1", "wait 1", "card e4 0.3", "card d5 0.3", "card d5 0.1", "card d5 0.3", "wait 8", "show",
                    "card g1 0.3", "card g1 0.1", "wait 1", "card g1 0.3", "card f1 0.3", "card f1 0.1", "card f1 0.3", "wait 3", "show",
                    "card g1 0.3", "card g1 0.1", "wait 1", "card g1 0.3", "card f3 0.3", "card f3 0.02", "card f3 0.3", "wait 6",
                    "card d1 0.3", "card d1 0.1", "wait 1", "card d1 0.3", "card e2 0.3", "card e2 0.02", "card e2 0.3", "wait 6",
                    "track board off", "wait 1", "track board on", "wait 4", "show"
                }).ToArray());
            }
            // Picked, the pawn leaves its square; it walks to e4 for a while; d7's pawn, struck on d5,
            // is gone for good and the striker stands there; touching its own bishop the knight
            // stays; knight and queen walk as their movers do.
            Assert.Contains("Settings skin Magic", output);
            // Rows run from rank 8 down to rank 1, with a dot for an empty square, and the six
            // boards come from the six show commands in order; while the pawn walks, the second
            // board still lists it on e2.
            Assert.Equal(new[]
            {
                "rnbqkbnr/pppppppp/......../......../......../......../PPPP.PPP/RNBQKBNR",
                "rnbqkbnr/pppppppp/......../......../......../......../PPPPPPPP/RNBQKBNR",
                "rnbqkbnr/pppppppp/......../......../....P.../......../PPPP.PPP/RNBQKBNR",
                "rnbqkbnr/ppp.pppp/......../...P..../......../......../PPPP.PPP/RNBQKBNR",
                "rnbqkbnr/ppp.pppp/......../...P..../......../......../PPPP.PPP/RNBQKBNR",
                "rnbqkbnr/ppp.pppp/......../...P..../......../.....N../PPPPQPPP/RNB.KB.R"
            }, HostRun.Boards(output));
        }
    }
}

/// <summary>
/// Test code that the runtime loads into the host's own process when a shop test names this
/// assembly in DOTNET_STARTUP_HOOKS: it turns the billing stand-in to paid (SHOP_TEST_PAID) or the
/// build to a developer's, whose debug panel skips the trial timers (SHOP_TEST_DEBUG_BUILD), when
/// the test asks; a frame after the first skin change starts it asks once for the skin named in
/// SHOP_TEST_SECOND_SKIN, as a partner's equip would; and after each skin change it prints, a
/// frame later, what the skinnable parts show: "[probe] skin=... board=... piece=mesh/material
/// arm=... grabber=... box=... text=... strategy=... card=... wide=... top=..." (wide: a square's
/// width beyond the usual board still counts as inside it, as on the larger Medieval board; top:
/// the piece's top point, where the card holds it).
/// </summary>
internal static class StartupHook
{
    /// <summary>
    /// Names of the environment variables that Settings sets and Initialize reads in the host
    /// process.
    /// </summary>
    public const string PAID = "SHOP_TEST_PAID";
    public const string DEBUG_BUILD = "SHOP_TEST_DEBUG_BUILD";
    public const string SECOND_SKIN = "SHOP_TEST_SECOND_SKIN";

    /// <summary>
    /// Set by SkinChanged and cleared on the next frame when the probe is printed, so several
    /// changes within one frame give a single probe.
    /// </summary>
    private static bool changed;
    /// <summary>
    /// second holds the requested skin name until it is used, and asked copies it when a change
    /// starts; both are cleared after the request, so only the first change triggers it, and
    /// nothing is asked when the variable is unset.
    /// </summary>
    private static string second = Environment.GetEnvironmentVariable(SECOND_SKIN), asked;

    /// <summary>
    /// Startup hooks run before the game's own entry point, so the flags and handlers are in place
    /// before the first frame.
    /// </summary>
    public static void Initialize()
    {
        if (Environment.GetEnvironmentVariable(PAID) == "1")
            BillingStandIn.PaidForTests = true;
        if (Environment.GetEnvironmentVariable(DEBUG_BUILD) == "1")
            Host.Scene.DebugBuild = true;
        SkinsController.SkinChanged += immediately => changed = true;
        SkinsController.SkinChangeStarted += skin => asked = second;
        // Each frame first sends any pending request and then prints a probe if a change finished
        // since the last frame; the requested change sets changed again and is probed on a later
        // frame.
        EngineHost.FrameStarted += () =>
        {
            if (asked != null)
            {
                // Enum.Parse throws when the name is not a member of Skin, and it matches case
                // exactly.
                SkinsController.Instance.SetNetworkSkin(Enum.Parse<Skin>(asked));
                asked = second = null;
            }
            if (!changed)
                return;
            changed = false;
            Console.WriteLine("[probe] " + Probe());
        };
    }

    private static GameObject Find(string name)
    {
        // First throws when no object has that name, so every part the probe names must exist in
        // the scene.
        return EngineHost.AllObjects.First(go => go.name == name);
    }

    private static string Probe()
    {
        // Single throws unless exactly one of the three boards is active, so each probe also
        // requires a skin change to leave one board on.
        string board = new[] { "DefaultBoard", "HolographicBoard", "MedievalBoard" }.Single(name => Find(name).activeSelf);
        var piece = Find("pawnWhite_01").GetComponent<ChessPiece>();
        // The IsChildOf filter picks the Magnet under the local player's card from among any
        // objects that share the name.
        var magnet = EngineHost.AllObjects.First(go => go.name == "Magnet" && go.transform.IsChildOf(PlayerCard.Local.transform));
        return "skin=" + SkinsController.Instance.CurrentSkin + " board=" + board
            + " piece=" + piece.MeshFilter.mesh.name + "/" + piece.DefaultRenderer.sharedMaterial.name
            + " arm=" + Find("PlayerArmScreen").GetComponent<Renderer>().sharedMaterials[0].shader.name
            + " grabber=" + magnet.GetComponent<MeshFilter>().mesh.name
            + " box=" + Find("ShopButtonMesh").GetComponent<Renderer>().sharedMaterial.name
            + " text=" + Find("ShopButtonLabel").GetComponent<TextMeshPro>().font.name
            + " strategy=" + StrategiesController.Instance.CurrentStrategyType
            + " card=" + PlayerCard.Local.Components.Strategies.CurrentStrategy.GetType().Name
            + " wide=" + Board.IsInsideInnerBoard(new Vector3(25f, 0f, 0f))
            + " top=" + piece.Strategies.CurrentStrategy.TopPoint.name;
    }
}
