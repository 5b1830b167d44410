/*
 * The chess clock is tested end to end: each test sends the game a script of commands (tap, press,
 * flip, track, wait, show) through HostRun and reads the text back. Play puts the OPEN script in
 * front, so every such test starts with the clock panel open. Shown picks one `show` dump out of
 * the output, Text finds one object's line in it, and Seconds turns that line's mm:ss into a
 * number. Most times are checked against ranges rather than exact values; only a few assertions
 * expect exact values or exact differences.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Xunit;

using static Tests.ClockTests;

namespace Tests
{
    /// <summary>
    /// The chess clock from the start command: its panel opened from the settings box, its types,
    /// the switch buttons at the board's sides pressed with the card, pause, reset and timeout, its
    /// settings, and its times across a restart.
    /// </summary>
    public class ClockTests
    {
        /// <summary>
        /// Bringing the game from its first screen to the open clock panel takes these steps: the
        /// marker and start taps, then board, settings and card tracked in turn, then ClockButton,
        /// with waits between the steps.
        /// </summary>
        public static readonly string[] OPEN =
        {
            "tap HaveMarkerButton", "tap StartButton", "track board on", "wait 4", "track settings on", "wait 3", "track card on",
            "press ClockButton", "wait 2"
        };

        /// <summary>
        /// Passed as the first argument of HostRun.Play in the online tests. With it, a reset on
        /// the default theme shows an ad first; the offline pause test runs without it and asserts
        /// that no ad is shown.
        /// </summary>
        public static readonly Dictionary<string, string> ONLINE = new Dictionary<string, string> { { "GAME_CHECKIP", "on" } };

        /// <summary>
        /// Reuses the caller's run, so a test can go on in the same run afterwards, as
        /// TheTimesComeBackAfterARestart does with a second run.Play.
        /// </summary>
        public static string Play(HostRun run, params string[] commands)
        {
            return run.Play(OPEN.Concat(commands).ToArray());
        }

        /// <summary>
        /// Each call makes its own HostRun and disposes of it, so no state carries over between
        /// calls.
        /// </summary>
        public static string Play(params string[] commands)
        {
            using (var run = new HostRun())
                return Play(run, commands);
        }

        /// <summary>What the n-th `show` printed (from the end when n is negative).</summary>
        public static string Shown(string output, int n = -1)
        {
            List<string> shows = HostRun.Shown(output);
            // A negative n counts back from the end: with three shows, n = -1 gives index 2 and n
            // = -2 gives index 1. Too few shows throws ArgumentOutOfRangeException.
            return shows[n < 0 ? shows.Count + n : n];
        }

        /// <summary>The text shown on that object, or null.</summary>
        public static string Text(string shown, string name)
        {
            // The name goes into the pattern unescaped, so it has to be a plain identifier. With
            // Multiline, ^ and $ match at each line, and the ": " right after the name keeps
            // "WhiteClock" from matching a longer name.
            var match = Regex.Match(shown, "^" + name + ": (.*)$", RegexOptions.Multiline);
            // Null when the object printed no line, which is how tests check that an object is
            // hidden.
            return match.Success ? match.Groups[1].Value.TrimEnd() : null;
        }

        /// <summary>The seconds a clock shows (mm:ss first on its text).</summary>
        public static int Seconds(string shown, string name)
        {
            // Only the first two number groups are read, so "14:00 | Delay: 5" gives 14*60+0 =
            // 840, but an h:mm:ss text such as 30:05:00 would read as 1805. A null Text (an object
            // not shown) makes Regex.Match throw.
            var match = Regex.Match(Text(shown, name), "^(\\d+):(\\d+)");
            return int.Parse(match.Groups[1].Value) * 60 + int.Parse(match.Groups[2].Value);
        }

        [Fact]
        public void TheClockButtonOpensTheClockOnTheDefaultTheme()
        {
            string output = Play("show");
            // On the standard type, both sides start at 20:00 and show no delay.
            Assert.Equal("Black: 20:00 | White: 20:00 |", Text(Shown(output), "ClockCurrentSettingsText"));
            Assert.Equal("STANDARD", Text(Shown(output), "StandardTypeButtonLabel"));
            Assert.DoesNotContain("Purchase theme", output);
        }

        [Fact]
        public void ATypeLoadsItsTimeAndDelayForBothSides()
        {
            string shown = Shown(Play("press FischerTypeButton", "wait 1", "show"));
            // Fischer loads 14:00 with a delay of 5 for both sides, with the increment set to
            // before the move.
            Assert.Equal("Black: 14:00 | Delay: 5 | White: 14:00 | Delay: 5 | Before", Text(shown, "ClockCurrentSettingsText"));
            Assert.Equal("14:00 | Delay: 5", Text(shown, "SwitchButtonClockBottom"));
            Assert.Equal("14:00", Text(shown, "WhiteClock"));
        }

        [Fact]
        public void ActivateRaisesTheSwitchButtonsAndTheCardShowsTheClockThatStoodStillWhileHidden()
        {
            string output = Play("press SwitchPlaceBottom", "wait 1", "show", "press ClockActivateButton", "wait 3", "show", "wait 6",
                "press ClockActivateButton", "wait 3", "show");
            // The three shows are: after white's clock has run (0), after the switch buttons were
            // hidden (1), and after they were raised again (2).
            string running = Shown(output, 0), hidden = Shown(output, 1), shown = Shown(output, 2);
            Assert.Equal("ACTIVATE", Text(hidden, "ClockActivateButtonLabel"));
            Assert.Null(Text(hidden, "SwitchButtonClockTop"));
            Assert.Null(Text(hidden, "WhiteClock"));
            Assert.Equal("DEACTIVATE", Text(shown, "ClockActivateButtonLabel"));
            foreach (string side in new[] { "Bottom", "Top", "Left", "Right" })
                Assert.NotNull(Text(shown, "SwitchButtonClock" + side));
            Assert.Equal("20:00", Text(shown, "BlackClock"));
            Assert.Equal(Text(shown, "WhiteClock"), Text(shown, "SwitchButtonClockTop"));
            // Between the first and last shows, 3 + 6 + 3 = 12 seconds were waited, but white lost
            // only 1 to 8 of them, so the hidden clock stood still.
            Assert.InRange(Seconds(running, "WhiteClock") - Seconds(shown, "WhiteClock"), 1, 8);
        }

        [Fact]
        public void PressingTheSideWhoseTurnItIsPassesTheTurnAndOnlyTheRunningTimeCountsDown()
        {
            string output = Play("press SwitchPlaceBottom", "wait 5", "show", "press SwitchPlaceTop", "wait 3", "show", "wait 3", "show");
            string white = Shown(output, 0), black = Shown(output, 1), later = Shown(output, 2);
            // Pressing the bottom side starts white, whose time shows on the top and right
            // buttons; the bottom button stays at 20:00.
            Assert.Equal("20:00", Text(white, "SwitchButtonClockBottom"));
            Assert.InRange(Seconds(white, "SwitchButtonClockTop"), 1190, 1195);
            Assert.Equal(Text(white, "SwitchButtonClockTop"), Text(white, "WhiteClock"));
            Assert.Equal(Text(white, "SwitchButtonClockTop"), Text(white, "SwitchButtonClockRight"));
            // Once black is running, the 3 seconds waited come off black exactly, and white's text
            // does not change.
            Assert.Equal(Seconds(black, "BlackClock") - 3, Seconds(later, "BlackClock"));
            Assert.Equal(Text(black, "SwitchButtonClockBottom"), Text(black, "BlackClock"));
            Assert.Equal(Text(black, "WhiteClock"), Text(later, "WhiteClock"));
        }

        [Fact]
        public void PauseStopsBothClocksAndResetRestartsThemWithoutAnAdOffline()
        {
            string output = Play("press SwitchPlaceBottom", "wait 2", "press ClockPauseButton", "wait 1", "show", "wait 3", "show",
                "press ClockResetButton", "wait 1", "show");
            // White ran about 2 seconds before the pause, so it reads between 1190 and 1198.
            Assert.InRange(Seconds(Shown(output, 0), "WhiteClock"), 1190, 1198);
            // Three more seconds while paused leave white's text unchanged, and black never
            // started.
            Assert.Equal(Text(Shown(output, 0), "WhiteClock"), Text(Shown(output, 1), "WhiteClock"));
            Assert.Equal("20:00", Text(Shown(output, 1), "BlackClock"));
            string reset = Shown(output, 2);
            // The label announces an ad, yet offline none is shown and the reset restores 20:00 on
            // the clock and the buttons.
            Assert.Equal("RESET (AD)", Text(reset, "ClockResetButtonLabel"));
            Assert.Equal("20:00", Text(reset, "WhiteClock"));
            Assert.Equal("20:00", Text(reset, "SwitchButtonClockTop"));
            Assert.DoesNotContain("Advertisment shown", output);
        }

        [Fact]
        public void AClockPausedByItsButtonStaysPausedWhenTheSwitchButtonsAreHiddenAndShownAgain()
        {
            string output = Play("press SwitchPlaceBottom", "wait 2", "press ClockPauseButton", "wait 1", "show",
                "press ClockActivateButton", "wait 3", "press ClockActivateButton", "wait 5", "show");
            // The pause holds through hiding and showing the buttons again: the text is the same
            // after 3 + 5 more seconds.
            Assert.Equal(Text(Shown(output, 0), "WhiteClock"), Text(Shown(output, 1), "WhiteClock"));
        }

        [Fact]
        public void TheStepButtonsChangeBothSidesAndStepFasterWhenRepeated()
        {
            string output = Play("press ClockSettingsButton", "wait 3", "press CommonMinutesUpButton", "press CommonMinutesUpButton",
                "press CommonMinutesUpButton", "press CommonMinutesUpButton", "press CommonSecondsUpButton", "wait 1", "show");
            string shown = Shown(output);
            // Four presses of minutes-up took 20 to 28, 8 minutes in all, and one seconds-up gave
            // 01. Both sides get 28:01.
            Assert.Equal("00:28", Text(shown, "CommonMinutesText"));
            Assert.Equal("01", Text(shown, "CommonSecondsText"));
            Assert.Equal("28:01", Text(shown, "SwitchButtonClockBottom"));
            Assert.Equal("28:01", Text(shown, "SwitchButtonClockTop"));
        }

        [Fact]
        public void TheTimesComeBackAfterARestart()
        {
            using (var run = new HostRun())
            {
                string first = Shown(Play(run, "press SwitchPlaceBottom", "wait 10", "show"));
                // The second-to-last show is the one right after the card is tracked again, before
                // SwitchPlaceTop; ClockButton is not pressed in this second script.
                string again = Shown(run.Play("tap HaveMarkerButton", "tap StartButton", "track board on", "wait 4", "track settings on",
                    "wait 3", "track card on", "show", "press SwitchPlaceTop", "wait 3", "show"), -2);
                // The first script left white running for about 10 seconds; its time and black's
                // untouched 20:00 come back unchanged.
                Assert.InRange(Seconds(first, "WhiteClock"), 1180, 1192);
                Assert.Equal(Text(first, "WhiteClock"), Text(again, "WhiteClock"));
                Assert.Equal(Text(first, "WhiteClock"), Text(again, "SwitchButtonClockTop"));
                Assert.Equal("20:00", Text(again, "BlackClock"));
            }
        }

        [Fact]
        public void StartingTheClockOnTheDefaultThemeRestartsThePausedClocksTrial()
        {
            string output;
            using (var run = new HostRun())
                output = run.Play(ONLINE, "tap HaveMarkerButton", "tap StartButton", "track board on", "wait 4", "track settings on",
                    "wait 3", "track card on", "press ShopButton", "wait 3", "press FirstSideNextButton", "wait 3",
                    "press ClocksWatchAdButton", "wait 15", "show", "press SecondSideNextButton", "wait 3", "press DefaultEquipButton",
                    "wait 8", "press ShopBackButton", "wait 3", "press ClockButton", "wait 3", "press SwitchPlaceBottom", "wait 2",
                    "press ShopButton", "wait 3", "press FirstSideNextButton", "wait 3", "show");
            // After the clocks ad, the shop's ClocksTimer reads between 14:30 and 15:00.
            Assert.InRange(Seconds(Shown(output, 0), "ClocksTimer"), 14 * 60 + 30, 15 * 60);
            // After the default theme is equipped and the clock is started, the timer reads
            // between 9:45 and 10:00 instead.
            Assert.InRange(Seconds(Shown(output, 1), "ClocksTimer"), 9 * 60 + 45, 10 * 60);
        }
    }

    /// <summary>
    /// The chess clock's rules through the same commands: what each type does to a move's time, a
    /// side running out, the typed fields, the separate settings and the Fischer switch, the ad
    /// before a reset online, and a bought theme's clock without ads.
    /// </summary>
    public class ClockRulesTests
    {
        /// <summary>
        /// Opens the settings panel; spliced into the scripts below.
        /// </summary>
        private static readonly string[] SETTINGS = { "press ClockSettingsButton", "wait 3" };

        /// <summary>
        /// Returns from the settings panel to the clock.
        /// </summary>
        private static readonly string[] BACK = { "press ClockSettingsBackButton", "wait 3" };

        [Fact]
        public void FischerAddsItsIncrementBronsteinGivesBackUpToItsDelayAndDelayWaitsBeforeCounting()
        {
            string output = Play("press FischerTypeButton", "wait 1", "press SwitchPlaceBottom", "wait 2", "show",
                "press BronsteinTypeButton", "wait 1", "press SwitchPlaceBottom", "wait 2", "press SwitchPlaceTop", "show",
                "wait 9", "press SwitchPlaceBottom", "show",
                "press DelayTypeButton", "wait 1", "press SwitchPlaceBottom", "wait 3", "show", "wait 4", "show");
            // Fischer 14:00 with an increment of 5 before the move: white gets 14:05, then runs
            // about 2 seconds, so it reads 14:01 to 14:04.
            Assert.InRange(Seconds(Shown(output, 0), "WhiteClock"), 14 * 60 + 1, 14 * 60 + 4);
            // Bronstein: white used 2 seconds and got them all back, so it is still at 15:00.
            Assert.Equal("15:00", Text(Shown(output, 1), "WhiteClock"));
            // Black used 9 seconds and got back only part of them, ending 4 to 8 seconds below
            // 15:00.
            Assert.InRange(Seconds(Shown(output, 2), "BlackClock"), 15 * 60 - 8, 15 * 60 - 4);
            // Delay type: the first 3 seconds of white's move take nothing from 13:00.
            Assert.Equal("13:00", Text(Shown(output, 3), "WhiteClock"));
            // Four more seconds (7 in all) pass the delay, so white is 1 to 3 seconds down.
            Assert.InRange(Seconds(Shown(output, 4), "WhiteClock"), 13 * 60 - 3, 13 * 60 - 1);
        }

        [Fact]
        public void ASideThatRunsOutStopsAtZeroAndTheClockStartsAgainOnceBothHave()
        {
            // Both sides are set to 0 minutes 5 seconds by typing digits into the fields.
            string output = Play(SETTINGS.Concat(new[] { "press CommonMinutesField", "press ClockDigit0", "press CommonSecondsField", "press ClockDigit5", "wait 1" })
                .Concat(BACK).Concat(new[] { "press SwitchPlaceBottom", "wait 7", "show", "press ClockPauseButton", "wait 1",
                    "press SwitchPlaceTop", "wait 7", "show" }).ToArray());
            string white = Shown(output, 0), after = Shown(output, 1);
            // White runs 7 seconds on a 5-second clock and stops at 00:00 without an exception;
            // black has not moved.
            Assert.Equal("00:00", Text(white, "WhiteClock"));
            Assert.Equal("00:05", Text(white, "BlackClock"));
            Assert.DoesNotContain("Exception", output);
            // After black has also run out, every clock, button and the settings text read 00:05
            // again.
            Assert.Equal("Black: 00:05 | White: 00:05 |", Text(after, "ClockCurrentSettingsText"));
            foreach (string clock in new[] { "WhiteClock", "BlackClock", "SwitchButtonClockTop", "SwitchButtonClockBottom" })
                Assert.Equal("00:05", Text(after, clock));
        }

        [Fact]
        public void TypedDigitsMakeATwoDigitValueUpTo59ThatBackspaceAndClearTakeBack()
        {
            string output = Play(SETTINGS.Concat(new[] { "press CommonSecondsField", "press ClockDigit7", "press ClockDigit8", "wait 1", "show",
                "press ClockBackspaceButton", "press ClockDigit3", "wait 1", "show", "press ClockClearButton", "wait 1", "show" }).ToArray());
            // Typing 7 then 8 would make 78; the value is held at 59, which also reaches the
            // bottom button as 20:59.
            Assert.Equal("59", Text(Shown(output, 0), "CommonSecondsFieldLabel"));
            Assert.Equal("20:59", Text(Shown(output, 0), "SwitchButtonClockBottom"));
            // Backspace drops the last digit of 59, leaving 5, and typing 3 makes 53. Clear gives
            // 00 and puts the clock back at 20:00.
            Assert.Equal("53", Text(Shown(output, 1), "CommonSecondsFieldLabel"));
            Assert.Equal("53", Text(Shown(output, 1), "CommonSecondsText"));
            Assert.Equal("00", Text(Shown(output, 2), "CommonSecondsFieldLabel"));
            Assert.Equal("20:00", Text(Shown(output, 2), "SwitchButtonClockTop"));
        }

        [Fact]
        public void TypedHoursOfADayOrMoreStayWhenTheMinutesAreTyped()
        {
            string output = Play(SETTINGS.Concat(new[] { "press CommonHoursField", "press ClockDigit3", "press ClockDigit0",
                "press CommonMinutesField", "press ClockDigit5", "wait 1", "show" }).ToArray());
            // Hours of 30 stay when the minutes are typed afterwards. Seconds is not used on this
            // h:mm:ss text.
            Assert.Equal("30:05:00", Text(Shown(output), "SwitchButtonClockBottom"));
        }

        [Fact]
        public void SeparateSettingsChangeEachSideAndCommonOnesGiveWhiteBlacksAgain()
        {
            string output = Play(SETTINGS.Concat(new[] { "flip SeparateSettingsToggle on", "wait 3", "press BlackMinutesDownButton",
                "press WhiteSecondsUpButton", "wait 1", "show", "flip SeparateSettingsToggle off", "wait 3", "show" }).ToArray());
            string separate = Shown(output, 0), common = Shown(output, 1);
            // With separate settings, black's minutes-down changes only the bottom button (19:00)
            // and white's seconds-up only the top (20:01). The common fields are hidden.
            Assert.Equal("19:00", Text(separate, "SwitchButtonClockBottom"));
            Assert.Equal("20:01", Text(separate, "SwitchButtonClockTop"));
            Assert.Equal("00:20", Text(separate, "WhiteMinutesText"));
            Assert.Null(Text(separate, "CommonMinutesText"));
            // Turning separate settings off gives both sides black's 19 minutes, white included.
            Assert.Equal("19:00", Text(common, "SwitchButtonClockTop"));
            Assert.Equal("00:19", Text(common, "CommonMinutesText"));
        }

        [Fact]
        public void FischerAfterTheMoveAddsTheIncrementWhenTheTurnPasses()
        {
            string output = Play(new[] { "press FischerTypeButton", "wait 1" }.Concat(SETTINGS)
                .Concat(new[] { "flip IncrementBeforeMoveToggle off", "wait 1" }).Concat(BACK)
                .Concat(new[] { "show", "press SwitchPlaceBottom", "wait 3", "show", "press SwitchPlaceTop", "show" }).ToArray());
            Assert.EndsWith("| After", Text(Shown(output, 0), "ClockCurrentSettingsText"));
            int moving = Seconds(Shown(output, 1), "WhiteClock");
            // With the increment set to after the move, white's running clock has no increment
            // yet: 14:00 less about 3 seconds.
            Assert.InRange(moving, 14 * 60 - 4, 14 * 60 - 2);
            // Passing the turn adds 3 to 5 seconds to what white showed while moving.
            Assert.InRange(Seconds(Shown(output, 2), "WhiteClock"), moving + 3, moving + 5);
        }

        [Fact]
        public void OnlineAResetOnTheDefaultThemeShowsAnAdFirst()
        {
            string output;
            using (var run = new HostRun())
                output = run.Play(ONLINE, OPEN.Concat(new[] { "press SwitchPlaceBottom", "wait 2", "press ClockResetButton",
                    "wait 1", "show", "wait 12", "show" }).ToArray());
            string during = Shown(output, 0);
            // The first show comes while the ad runs: white has not been reset yet.
            Assert.InRange(Seconds(during, "WhiteClock"), 1190, 1198);
            // Only the output after the first "> show" is searched, so the finished ad comes after
            // that show. If that text were missing, IndexOf would give -1 and Substring would
            // throw.
            Assert.Contains("Advertisment shown: Finished", output.Substring(output.IndexOf("> show")));
            Assert.Equal("20:00", Text(Shown(output, 1), "WhiteClock"));
            Assert.Equal("20:00", Text(Shown(output, 1), "SwitchButtonClockTop"));
        }

        [Fact]
        public void OnABoughtThemeTheClockOpensAndResetsWithoutAnAd()
        {
            // Copies ONLINE and adds the .NET runtime's DOTNET_STARTUP_HOOKS variable, which names
            // the test assembly so the runtime runs its StartupHook type before the game, with
            // StartupHook.PAID set to "1".
            var paid = new Dictionary<string, string>(ONLINE)
            {
                { "DOTNET_STARTUP_HOOKS", typeof(StartupHook).Assembly.Location }, { StartupHook.PAID, "1" }
            };
            string output;
            using (var run = new HostRun())
                output = run.Play(paid, "tap HaveMarkerButton", "tap StartButton", "track board on", "wait 4", "track settings on",
                    "wait 3", "track card on", "press ShopButton", "wait 3", "press MagicBuyButton", "wait 10", "press ShopBackButton",
                    "wait 3", "press ClockButton", "wait 2", "press SwitchPlaceBottom", "wait 2", "press ClockResetButton", "wait 1", "show");
            string shown = Shown(output);
            Assert.Contains("Magic state set to Owned", output);
            // After the Magic theme is bought, the reset label has no "(AD)", and the reset shows
            // no ad.
            Assert.Equal("RESET", Text(shown, "ClockResetButtonLabel"));
            Assert.Equal("20:00", Text(shown, "WhiteClock"));
            Assert.DoesNotContain("Advertisment shown", output);
        }
    }
}
