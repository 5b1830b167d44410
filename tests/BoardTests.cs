/*
 * Each test runs the game in a HostRun, feeds it text commands such as taps, marker tracking, card
 * positions and waits, and checks the printed log. Most tests go through Play, which runs START
 * first so the board marker is in view before the test's own steps. HostRun.Boards pulls out the
 * boards that show printed, rank 8 first with '.' for an empty square and '/' between ranks, and
 * the last one is the final state.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

using Xunit;

namespace Tests
{
    /// <summary>
    /// The board game from the start command: the board appears, the card carries pieces, takes,
    /// throws, the network comes and goes, the camera refocuses.
    /// </summary>
    public class BoardTests
    {
        /// <summary>
        /// Taps the two start buttons and brings the board marker into view, then waits 4 seconds
        /// before each test's own commands run.
        /// </summary>
        private static readonly string[] START = { "tap HaveMarkerButton", "tap StartButton", "track board on", "wait 4" };

        /// <summary>
        /// START and the given commands go to a single run.Play call, so they share one log and one
        /// game.
        /// </summary>
        private static string Play(HostRun run, params string[] commands)
        {
            var all = new List<string>(START);
            all.AddRange(commands);
            return run.Play(all.ToArray());
        }

        /// <summary>
        /// Opens a fresh HostRun for one game and disposes of it once the output has been returned.
        /// </summary>
        private static string Play(params string[] commands)
        {
            using (var run = new HostRun())
                return Play(run, commands);
        }

        [Fact]
        public void TheBoardAppearsOnceOfflineAndGoesOnlineWhenTheCheckIpServiceAnswers()
        {
            string output = Play("show", "track board off", "wait 1", "show", "track board on", "wait 2", "show", "checkip on", "wait 8");
            // The log is split at the echoed "> checkip on": before it the game joined a room
            // without saving a room code, and after it the code saved is 127.0.0.1. Losing and
            // regaining the board in between must not replay the reveal, and the last board
            // printed is the starting position.
            string offline = output.Substring(0, output.IndexOf("> checkip on"));
            Assert.Single(Regex.Matches(output, "Playing reveal"));
            Assert.Contains("(the board is not in view)", offline);
            Assert.Equal("rnbqkbnr/pppppppp/......../......../......../......../PPPPPPPP/RNBQKBNR", HostRun.Boards(output).Last());
            Assert.Contains("network_action=Joined room", offline);
            Assert.DoesNotContain("SaveRoomCode", offline);
            Assert.Contains("SaveRoomCode => 127.0.0.1", output.Substring(output.IndexOf("> checkip on")));
        }

        [Fact]
        public void TheCardFollowsTheHandAndPicksThePieceUnderIt()
        {
            // The card is put over e2 at 0.3, then at 0.1 for a second, then back at 0.3; the last
            // board lacks the e2 pawn, and the final show no longer prints "Pick me up".
            string output = Play("show", "track card on", "card e2 0.3", "card e2 0.1", "wait 1", "card e2 0.3", "show");
            Assert.Equal("rnbqkbnr/pppppppp/......../......../......../......../PPPP.PPP/RNBQKBNR", HostRun.Boards(output).Last());
            Assert.DoesNotContain("Pick me up", output.Substring(output.LastIndexOf("> show")));
        }

        [Fact]
        public void APieceCarriedToAnotherSquareIsPlacedThere()
        {
            string output = Play("track card on", "card e2 0.3", "card e2 0.1", "wait 1", "card e4 0.3", "card e4 0.1",
                "wait 1", "card e4 0.4", "wait 1", "show");
            // Rank 4, the fifth segment, now has the pawn on the e file, and rank 2 lacks it; a
            // saved session must also be printed.
            Assert.Equal("rnbqkbnr/pppppppp/......../......../....P.../......../PPPP.PPP/RNBQKBNR", HostRun.Boards(output).Last());
            Assert.Contains("Saving session", output);
        }

        [Fact]
        public void RammingAnEnemyTakesItOffTheBoard()
        {
            string output = Play("track card on", "card d2 0.3", "card d2 0.1", "wait 1", "card d2 0.3", "card d5 0.3",
                "card d5 0.15", "wait 1", "card d7 0.15", "wait 1", "card d7 0.1", "wait 2", "show");
            // Black's d7 pawn is gone, and the white pawn stands on d7 in its place after the card
            // was swept from d5 to d7 at 0.15; d2 stays empty.
            Assert.Equal("rnbqkbnr/pppPpppp/......../......../......../......../PPP.PPPP/RNBQKBNR", HostRun.Boards(output).Last());
        }

        [Fact]
        public void TheGameFollowsTheNetworkAndThePhonesPauses()
        {
            using (var run = new HostRun())
            {
                // This run sets GAME_CHECKIP to on from the start, so the game is online before
                // checkip is turned off; each Substring below slices the log between two echoed
                // commands.
                string output = run.Play(new Dictionary<string, string> { { "GAME_CHECKIP", "on" } },
                    "tap HaveMarkerButton", "tap StartButton", "track board on", "wait 4",
                    "checkip off", "wait 6", "checkip on", "wait 8", "pause", "wait 1", "resume", "wait 5");
                string lost = output.Substring(output.IndexOf("> checkip off"));
                Assert.Contains("error=Connection lost", lost);
                string back = output.Substring(output.IndexOf("> checkip on"));
                Assert.Contains("SaveRoomCode => 127.0.0.1", back.Substring(0, back.IndexOf("> pause")));
                string paused = output.Substring(output.IndexOf("> pause"));
                Assert.Contains("Disconnected from photon", paused.Substring(0, paused.IndexOf("> resume")));
                Assert.Contains("SaveRoomCode => 127.0.0.1", paused.Substring(paused.IndexOf("> resume")));
            }
        }

        [Fact]
        public void ATouchRefocusesTheCamera()
        {
            using (var run = new HostRun())
            {
                // A bare tap follows a second of waiting, so any focus message before "> tap"
                // would come from something other than the touch.
                string output = run.Play("wait 1", "tap", "wait 0.5");
                Assert.DoesNotContain("Camera: focus", output.Substring(0, output.IndexOf("> tap")));
                Assert.Contains("Camera: focus mode FOCUS_MODE_TRIGGERAUTO", output.Substring(output.IndexOf("> tap")));
            }
        }

        [Fact]
        public void ShakingTheCardThrowsTheKnightThatLandsOnTheBoard()
        {
            string output = Play("track card on", "card g1 0.3", "card g1 0.1", "wait 1", "card g1 0.3", "card f3 0.3", "wait 1",
                "shake", "wait 2", "show");
            // Carrying the knight to f3 must not save; only the throw after "> shake" does.
            Assert.DoesNotContain("Saving session", output.Substring(0, output.IndexOf("> shake")));
            Assert.Contains("Saving session", output.Substring(output.IndexOf("> shake")));
            string board = HostRun.Boards(output).Last();
            // g1 is empty in rank 1, yet two white knights remain on the board, so the thrown one
            // ended up on some square.
            Assert.EndsWith("/RNBQKB.R", board);
            Assert.Equal(2, board.Count(c => c == 'N'));
        }

        [Fact]
        public void APawnPushedOverSlowlyIsTakenWhenItTips()
        {
            // Slower than a ram (0.015 a frame), high enough that the carried pawn meets the top of d7's.
            var push = Enumerable.Range(1, 24).Select(i => "card -0.0915 0.19 " + (0.0915 + i * 0.015).ToString(CultureInfo.InvariantCulture));
            // Each push line's last number rises 0.015 a step, from 0.1065 at i=1 to 0.4515 at
            // i=24, while the first two stay at -0.0915 and 0.19.
            string output = Play(new[] { "track card on", "card d2 0.3", "card d2 0.1", "wait 1", "card d2 0.3", "card d5 0.19", "wait 1" }
                .Concat(push).Concat(new[] { "wait 1", "show" }).ToArray());
            // Black's d7 pawn is gone (rank 7 reads "ppp.pppp"), and unlike the ram the white pawn
            // doesn't show on d7; d2 stays empty.
            Assert.Equal("rnbqkbnr/ppp.pppp/......../......../......../......../PPP.PPPP/RNBQKBNR", HostRun.Boards(output).Last());
        }

        [Fact]
        public void APieceLetGoWhenTheCardIsLostFallsOntoItsSquare()
        {
            string output = Play("track card on", "card b2 0.3", "card b2 0.1", "wait 1", "card b2 0.3", "card b3 0.3",
                "track card off", "wait 5", "show");
            // The b2 pawn now stands on b3 in rank 3 (".P......"), the square the card was over
            // when tracking was lost.
            Assert.Equal("rnbqkbnr/pppppppp/......../......../......../.P....../P.PPPPPP/RNBQKBNR", HostRun.Boards(output).Last());
        }
    }
}
