/*
 * Each test starts the host in a fresh data folder with one marker-layout setting, walks past the
 * tutorial and turns tracking on. It then runs the same card gestures, MOVE, which carry the e2
 * pawn to e4. The last printed board must equal MOVED, which shows that the game goes on with that
 * layout. The last `show` must hold the modes panel opened by ModesButton.
 */
using System.Collections.Generic;
using System.Linq;

using Xunit;

namespace Tests
{
    /// <summary>
    /// The scene's other marker layouts from the start command: the book-shaped board marker and
    /// the settings box attached to the board.
    /// </summary>
    public class LayoutTests
    {
        /// <summary>
        /// The start position with the e2 pawn on e4, written the way HostRun.Boards gives it: rank
        /// 8 first, '.' for an empty square.
        /// </summary>
        private const string MOVED = "rnbqkbnr/pppppppp/......../......../....P.../......../PPPP.PPP/RNBQKBNR";

        /// <summary>
        /// The card is held over e2, then over e4, each time high then low with a pause, and is
        /// lifted to 0.4 at the end.
        /// </summary>
        private static readonly string[] MOVE =
        {
            "card e2 0.3", "card e2 0.1", "wait 1", "card e4 0.3", "card e4 0.1", "wait 1", "card e4 0.4"
        };

        /// <summary>
        /// A new HostRun for each call, so no save from another test reaches this start, and the
        /// folder is deleted afterwards.
        /// </summary>
        private static string Play(string setting, string value, params string[] commands)
        {
            using (var run = new HostRun())
                return run.Play(new Dictionary<string, string> { { setting, value } }, commands);
        }

        [Fact]
        public void TheBookRevealsTheBoardAfterItsCoverOpensAndTheGameGoesOn()
        {
            string output = Play("GAME_BOARD_MARKER", "book", new[] { "tap HaveMarkerButton", "tap StartButton", "track board on", "wait 6",
                "track settings on", "track card on", "wait 3" }.Concat(MOVE).Concat(new[] { "press ModesButton", "wait 2", "show" }).ToArray());
            // IndexOf gives -1 when the reveal line is missing, so this fails both when there is
            // no reveal and when it comes before the `wait 6` echo.
            Assert.True(output.IndexOf("Playing reveal") > output.IndexOf("> wait 6"));
            Assert.Equal(MOVED, HostRun.Boards(output).Last());
            Assert.Contains("ClassicButtonLabel: Classic", HostRun.Shown(output).Last());
        }

        [Fact]
        public void TheAttachedBoxShowsWithTheBoardAndOnlyItsPanelInViewIsPressed()
        {
            string output = Play("GAME_SETTINGS_MARKER", "attached", new[] { "tap HaveMarkerButton", "tap StartButton", "track board on", "wait 4",
                "show", "track card on" }.Concat(MOVE).Concat(new[] { "press RedoButton", "wait 1", "press ModesButton", "wait 2", "press UndoButton", "show" }).ToArray());
            Assert.Contains("UndoButtonLabel: Undo", HostRun.Shown(output).First());
            // Redo sits beside Undo: the card's grabber, off to one side, is brought onto Redo itself.
            Assert.Contains("Input:</color> RedoButton pressed", output);
            Assert.DoesNotContain("UndoButton pressed", output);
            // The host's reply comes straight after the echoed command and before the next echo,
            // so the exact sequence is checked.
            Assert.Contains("> press UndoButton\n? UndoButton is not in view\n> show", output);
            Assert.Equal(MOVED, HostRun.Boards(output).Last());
            Assert.Contains("ClassicButtonLabel: Classic", HostRun.Shown(output).Last());
        }
    }
}
