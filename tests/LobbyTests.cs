/*
 * Each test drives the lobby through the host process by concatenating command lists with
 * Commands. It reads this phone's code from a `show` with Code and checks tooltips, partner texts
 * and `SaveRoomCode` lines. Several tests call Play twice in one HostRun, so the second start
 * reads what the first one saved. Timed cases, such as the partner wait and the rejoin after a
 * partner leaves, rely on the waits summed across the lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Xunit;

namespace Tests
{
    /// <summary>
    /// The lobby and two-player rooms from the start command, with the partner's phone as the
    /// Photon stand-in's `partner join|leave`, and the session saved and restored at the next start.
    /// </summary>
    public class LobbyTests
    {
        /// <summary>
        /// Skips the tutorial, then turns on tracking of the board, then the card and the settings
        /// marker, with waits between them.
        /// </summary>
        private static readonly string[] START =
        {
            "tap HaveMarkerButton", "tap StartButton", "track board on", "wait 4", "track card on", "track settings on", "wait 3"
        };

        /// <summary>
        /// Tests without this setting run offline, where the keypad's digits do nothing.
        /// </summary>
        private static readonly Dictionary<string, string> ONLINE = new Dictionary<string, string> { { "GAME_CHECKIP", "on" } };

        /// <summary>
        /// Connect opens the lobby, and LastRoomButton leaves its local network room so the keypad
        /// is shown.
        /// </summary>
        private static readonly string[] TO_KEYPAD = { "press ConnectButton", "wait 3", "press LastRoomButton", "wait 3" };

        /// <summary>Commands and lists of commands, in one list.</summary>
        private static string[] Commands(params object[] parts)
        {
            // A string[] part is spliced in and a string part is kept as one command; a part of
            // any other type throws InvalidCastException. For example, Commands(START, "show")
            // gives START's seven commands followed by "show".
            return parts.SelectMany(part => part as string[] ?? new[] { (string)part }).ToArray();
        }

        /// <summary>The card presses the keypad's digits one after another.</summary>
        private static string[] Type(string digits)
        {
            // For example, Type("12") gives "press Digit1", "wait 0.5", "press Digit2", "wait
            // 0.5".
            return digits.SelectMany(digit => new[] { "press Digit" + digit, "wait 0.5" }).ToArray();
        }

        /// <summary>From the start, opens the lobby, leaves its local network room and types the partner's code.</summary>
        private static string[] Pair(string partnerCode)
        {
            // The final wait gives the join time to finish before the caller's next command.
            return Commands(START, TO_KEYPAD, Type(partnerCode), "wait 3");
        }

        private static string Code(string screen)
        {
            // The code has four digits from 1 to 9. With no match Groups[1].Value is the empty
            // string, which the first test rejects with Assert.NotEmpty.
            return Regex.Match(screen, "PlayerCodeText: PLAYER #([1-9]{4})").Groups[1].Value;
        }

        [Fact]
        public void ConnectOpensTheLobbyWhereTheTooltipShowsThisPhonesCodeKeptForTheNextStart()
        {
            using (var run = new HostRun())
            {
                // Offline: the lobby is in a single-player room and shows the keypad, whose digits do
                // nothing without network, and no room was visited yet.
                var first = HostRun.Shown(run.Play(Commands(START, "press ConnectButton", "wait 3", "show",
                    "press Digit5", "wait 1", "show", "press LastRoomButton", "wait 1", "show")));
                // first[0] is the `show` right after Connect, when the tooltip still has an empty
                // entered code.
                string code = Code(first[0]);
                Assert.NotEmpty(code);
                Assert.Contains("Tooltip: Your player number is " + code + " | Enter other player number: \n", first[0]);
                Assert.Contains("PartnerCodeText: JOIN PLAYER #\n", first[1]);
                Assert.Contains("Tooltip: You have not visited any room yet!", first[2]);

                string second = HostRun.Shown(run.Play(Commands(START, "press ConnectButton", "wait 3", "show")))[0];
                // The second Play uses the same data folder, so an equal code proves it was kept.
                Assert.Equal(code, Code(second));
            }
        }

        [Fact]
        public void TheTypedCodeJoinsTheRoomOfBothCodesLowerFirstAndWaitsForThePartner()
        {
            using (var run = new HostRun())
            {
                string output = run.Play(ONLINE, Commands(Pair("9999"), "show", "partner join", "wait 1", "show"));
                var screens = HostRun.Shown(output);
                string code = Code(screens[0]);
                Assert.Contains("Android: request permission android.permission.RECORD_AUDIO", output);
                // Codes use only the digits 1 to 9, so this phone's code is at most 9999 and comes
                // first. For example, a code of 4321 saves the room 43219999.
                Assert.Contains("SaveRoomCode => " + code + "9999", output);
                Assert.Contains("Tooltip: Waiting for a partner", screens[0]);
                Assert.Contains("Tooltip: Other player connected. Enjoy the game!", screens[1]);
                Assert.Contains("PartnerCodeText: JOINED PLAYER #9999", screens[1]);
            }
        }

        [Fact]
        public void AfterExitRoomAndBackTheLobbyButtonRejoinsTheLastRoomAndTurnsToTheLobby()
        {
            using (var run = new HostRun())
            {
                // The button leaves the single-player room and turns the panel while leaving it.
                string shown = HostRun.Shown(run.Play(ONLINE, Commands(Pair("9999"), "partner join", "wait 1", "press LastRoomButton", "wait 3",
                    "press LobbyBackButton", "wait 3", "press ConnectButton", "wait 3", "show")))[0];
                // After Back and Connect the lobby shows the joined partner again, without a code
                // being typed.
                Assert.Contains("PartnerCodeText: JOINED PLAYER #9999", shown);
            }
        }

        [Fact]
        public void APartnersCardBringsItsAdArmTooUntilThePartnerLeaves()
        {
            using (var run = new HostRun())
            {
                List<string> shown = HostRun.Shown(run.Play(ONLINE, Commands(START, "partner join", "wait 1", "press ShopButton", "wait 2",
                    "press MagicWatchAdButton", "wait 3", "show", "wait 11", "partner leave", "wait 1", "press HolographicWatchAdButton", "wait 3", "show")));
                // shown[0] comes 3 seconds after the ad while the partner is in the room. shown[1]
                // comes after the partner has left and a second ad has been watched.
                Assert.Contains("PartnerArmCountdownSeconds", shown[0]);
                Assert.Contains("PlayerArmCountdownSeconds", shown[1]);
                Assert.DoesNotContain("PartnerArmCountdownSeconds", shown[1]);
            }
        }

        [Fact]
        public void WithNoPartnerForAMinuteTheWaitEndsAndTheCodeIsCleared()
        {
            using (var run = new HostRun())
            {
                // From the last digit, the first `show` comes 3 + 55 = 58 seconds later and the
                // second 66 seconds later, on each side of a minute.
                var screens = HostRun.Shown(run.Play(ONLINE, Commands(Pair("9999"), "wait 55", "show", "wait 8", "show")));
                Assert.Contains("Tooltip: Waiting for a partner", screens[0]);
                Assert.Contains("Tooltip: Other player did not enter the room", screens[1]);
                Assert.Contains("PartnerCodeText: JOIN PLAYER #\n", screens[1]);
            }
        }

        [Fact]
        public void LastRoomLeavesForASingleRoomOrRejoinsTheLastClearEmptiesTheCodeAndBackReturns()
        {
            using (var run = new HostRun())
            {
                // screens[0] is taken after typing 12 and screens[1] after Clear. After 9999 the
                // room is joined and LastRoomButton leaves it, giving screens[2]. Pressing it
                // again rejoins, and the partner arrives for screens[3]. LobbyBackButton then
                // gives screens[4].
                string output = run.Play(ONLINE, Commands(START, TO_KEYPAD, Type("12"), "show", "press ClearCodeButton", "wait 1", "show",
                    Type("9999"), "wait 3", "press LastRoomButton", "wait 3", "show", "press LastRoomButton", "wait 3", "partner join", "wait 1", "show",
                    "press LobbyBackButton", "wait 3", "show"));
                var screens = HostRun.Shown(output);
                string code = Code(screens[0]);
                Assert.Contains("PartnerCodeText: JOIN PLAYER #12\n", screens[0]);
                Assert.Contains("PartnerCodeText: JOIN PLAYER #\n", screens[1]);
                Assert.Contains("PartnerCodeText: JOIN PLAYER #\n", screens[2]);
                Assert.Contains("LastRoomButtonLabel: LAST ROOM", screens[2]);
                // One save from typing 9999 and one from rejoining with LastRoomButton.
                Assert.Equal(2, Regex.Matches(output, "SaveRoomCode => " + code + "9999").Count);
                Assert.Contains("PartnerCodeText: JOINED PLAYER #9999", screens[3]);
                Assert.Contains("ConnectButtonLabel: Lobby", screens[4]);
                Assert.DoesNotContain("PlayerCodeText", screens[4]);
            }
        }

        [Fact]
        public void APartnerWhoLeavesIsWaitedForAfterFiveSecondsAndWelcomedBack()
        {
            using (var run = new HostRun())
            {
                // The partner leaves, so the first `show` comes 4 seconds later and the second 6
                // seconds later, on each side of five seconds.
                var screens = HostRun.Shown(run.Play(ONLINE, Commands(Pair("9999"), "partner join", "wait 1", "partner leave", "wait 4", "show",
                    "wait 2", "show", "partner join", "wait 1", "show")));
                Assert.Contains("PartnerCodeText: JOINED PLAYER #9999", screens[0]);
                Assert.Contains("PartnerCodeText: ALONE IN ROOM", screens[1]);
                Assert.Contains("Tooltip: Waiting for a partner", screens[1]);
                Assert.Contains("Tooltip: Other player connected. Enjoy the game!", screens[2]);
                Assert.Contains("PartnerCodeText: JOINED PLAYER #9999", screens[2]);
            }
        }

        [Fact]
        public void TheVoiceSwitchAndPushToTalkDriveThisPhonesRecorder()
        {
            using (var run = new HostRun())
            {
                // Only this player's switch of the two turns; the talk button is held a second.
                string output = run.Play(ONLINE, Commands(Pair("9999"), "partner join", "wait 1",
                    "flip VoiceToggle1 on", "flip VoiceToggle2 on", "wait 1", "flip VoiceToggle1 off", "flip VoiceToggle2 off", "wait 1",
                    "card 1.04 0.2 0.1", "card 1.04 0.105 0.1", "wait 1", "card 1.04 0.2 0.1", "wait 1"));
                // Keeps only the recorder lines, in printed order and joined by newlines, so the
                // expected string checks both the order and the count.
                string voice = string.Join("\n", output.Split('\n').Where(line => line.StartsWith("Voice: ")));
                Assert.Equal("Voice: transmit on\nVoice: voice detection on\nVoice: transmit off\nVoice: voice detection off\n"
                    + "Voice: transmit on\nVoice: transmit off", voice);
            }
        }

        [Fact]
        public void OnALocalNetworkConnectingJoinsTheRoomNamedAfterItsAddress()
        {
            using (var run = new HostRun())
            {
                // A partner leaving a local network room does not turn it back to waiting.
                string output = run.Play(ONLINE, Commands(START, "press ConnectButton", "wait 3", "partner join", "wait 1", "partner leave", "wait 6", "show"));
                // The local network room is named after the address, so its save holds that
                // address instead of two codes.
                Assert.Contains("SaveRoomCode => 127.0.0.1", output);
                Assert.Contains("network_action=Photon player connected", output);
                Assert.Contains("PartnerCodeText: LOCAL NETWORK", HostRun.Shown(output)[0]);
            }
        }

        [Fact]
        public void TheNextStartRestoresTheSavedModePiecesPanelAndHistory()
        {
            using (var run = new HostRun())
            {
                // The first start has no save and picks Pawns mode, then moves e2 to e4 with the
                // card.
                string first = run.Play(Commands(START, "press ModesButton", "wait 3", "press PawnsButton", "wait 3",
                    "card e2 0.3", "card e2 0.1", "card e4 0.3", "card e4 0.1", "wait 1", "card e4 0.3", "wait 2"));
                Assert.Contains("No session loaded; Loading new session", first);

                // The second start has no ModesButton press, so the Back label shows the modes
                // panel was restored.
                var screens = HostRun.Shown(run.Play("tap HaveMarkerButton", "tap StartButton", "track settings on", "track board on", "wait 4",
                    "track card on", "show", "press ModesBackButton", "wait 3", "press UndoButton", "wait 3", "show"));
                Assert.Contains("ModesBackButtonLabel: Back", screens[0]);
                // The restored Pawns board keeps only the pawns and the e4 move.
                Assert.Contains("8 ........\n7 pppppppp\n6 ........\n5 ........\n4 ....P...\n3 ........\n2 PPPP.PPP\n1 ........\n  abcdefgh", screens[0]);
                // Undo works on the restored history and puts the pawn back on e2.
                Assert.Contains("4 ........\n3 ........\n2 PPPPPPPP\n1 ........\n  abcdefgh\n", screens[1]);

                // The save is this device's: another device id starts the default session.
                string other = run.Play(new Dictionary<string, string> { { "GAME_DEVICE_ID", "other-device" } }, Commands(START, "show"));
                Assert.Contains("No session loaded; Loading new session", other);
                Assert.Contains("2 PPPPPPPP\n1 RNBQKBNR\n", HostRun.Shown(other)[0]);
            }
        }
    }
}
