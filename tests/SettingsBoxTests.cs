/*
 * Drives the settings box through command lines (marker tracking, card positions, presses, switch
 * flips, waits). It then reads back what was printed, the sounds, the raised squares and the board
 * text. Most tests build the scene inside GameInProcess, after GameInProcess.InOwnContext has
 * moved them into a load context of their own; one test runs through HostRun instead. START brings
 * each game to the open settings box with the card in view. Move and Moves turn square pairs into
 * card commands that lift a piece and set it down, and the expected boards use the same
 * rank-8-first text as GameInProcess.Board.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using UnityEngine;

using Xunit;

namespace Tests
{
    /// <summary>
    /// The settings box from the start command: it appears with its marker, its buttons turn it to
    /// their panels, its switches give move hints and zero gravity and come back with the session,
    /// Undo, Redo and Reset, the game modes, and the ad arm that rises from it; a button held down as
    /// its click hides it, and a turn cut short.
    /// </summary>
    [Collection("Board")]
    public class SettingsBoxTests
    {
        /// <summary>
        /// Every test runs this first: it skips the tutorial, starts the game, shows the board,
        /// then the settings marker and the card, with a pause so the box has time to open.
        /// </summary>
        private static readonly string[] START =
        {
            "tap HaveMarkerButton", "tap StartButton", "track board on", "wait 4", "track settings on", "track card on", "wait 3"
        };

        /// <summary>
        /// Ranks 8 to 1 are separated by '/', '.' is an empty square, lowercase is black and
        /// uppercase is white; this is the classic starting position.
        /// </summary>
        private const string FIRST = "rnbqkbnr/pppppppp/......../......../......../......../PPPPPPPP/RNBQKBNR";
        /// <summary>
        /// Only the two pawn ranks are filled, as the Pawns mode sets them up.
        /// </summary>
        private const string PAWNS = "......../pppppppp/......../......../......../......../PPPPPPPP/........";

        /// <summary>The card takes the piece on one square and puts it down on another.</summary>
        private static string[] Move(string from, string to)
        {
            // The card goes 0.3 above the first square and down to 0.1, and the 1-second wait lets
            // it pick up the piece. The same lift, lower and wait at the second square put the
            // piece down, and a final lift leaves the card clear.
            return new[] { "card " + from + " 0.3", "card " + from + " 0.1", "wait 1", "card " + to + " 0.3", "card " + to + " 0.1", "wait 1", "card " + to + " 0.3" };
        }

        private static string[] Moves(params string[] fromTo)
        {
            // "e2 e4" splits into "e2" and the text after the space, "e4"; the command lists are
            // joined in the order the moves are given.
            return fromTo.SelectMany(move => Move(move.Substring(0, 2), move.Substring(3))).ToArray();
        }

        [Fact]
        public void TheBoxOpensOnTheSettingsPanelWhenItsMarkerIsSeenAndHidesWhenLost()
        {
            if (GameInProcess.InOwnContext(this))
                return;
            using (var phone = new GameInProcess())
            {
                string before = phone.Play("tap HaveMarkerButton", "tap StartButton", "track board on", "wait 4", "show");
                string seen = phone.Play("track settings on", "wait 3", "show");
                string lost = phone.Play("track settings off", "wait 1", "show");
                // Before the settings marker is tracked, no button label is shown at all.
                Assert.DoesNotContain("ButtonLabel", before);
                foreach (string label in new[] { "UndoButtonLabel: Undo", "RedoButtonLabel: Redo", "ResetButtonLabel: Reset", "PlacementIndicatorsLabel: Placement indicators",
                    "WhiteHintsToggleLabel: White", "BlackHintsToggleLabel: Black", "ModesButtonLabel: Modes", "ShopButtonLabel: Shop", "ConnectButtonLabel: Lobby" })
                    Assert.Contains(label, seen);
                // Classic belongs to the Modes panel, so it is not on the settings panel.
                Assert.DoesNotContain("ClassicButtonLabel", seen);
                Assert.Contains("SettingsAppear", phone.Sounds);
                Assert.DoesNotContain("ButtonLabel", lost);
            }
        }

        [Fact]
        public void APanelsButtonTurnsTheBoxToItAndBackTurnsItToSettings()
        {
            if (GameInProcess.InOwnContext(this))
                return;
            using (var phone = new GameInProcess())
            {
                phone.Play(START);
                // With the card held over a button, it shows the arrow instead of the magnet, and
                // the grabber collider is taller than 1 in y.
                phone.Play(phone.Above("ModesButton", 0.3f), "wait 1");
                Assert.True(phone.Find("PlayerCard/Arrow").activeSelf);
                Assert.False(phone.Find("PlayerCard/Magnet").activeSelf);
                Assert.True(phone.Find("GrabberCollider").GetComponent<BoxCollider>().size.y > 1f);

                // The count is taken first so that only the sounds caused by the press are
                // compared below.
                int heard = phone.Sounds.Count;
                string modes = phone.Play("press ModesButton", "wait 2", "show");
                Assert.Contains("Android: vibrate(50)", modes);
                Assert.Contains("ClassicButtonLabel: Classic", modes);
                Assert.Contains("RestartClassicLabel: Restart classic", modes);
                Assert.Contains("ZeroGravityToggleLabel: Zero G", modes);
                Assert.DoesNotContain("UndoButtonLabel", modes);
                // The press plays exactly two sounds, the click and then the box's appear sound,
                // in that order.
                Assert.Equal(new[] { "ButtonClicked", "SettingsAppear" }, phone.Sounds.Skip(heard));

                // Back on settings, a card over a square brings the magnet back and returns the
                // collider's height to 1.
                string back = phone.Play("press ModesBackButton", "wait 2", "show", "card e2 0.3", "wait 1");
                Assert.Contains("UndoButtonLabel: Undo", back);
                Assert.DoesNotContain("ClassicButtonLabel", back);
                Assert.False(phone.Find("PlayerCard/Arrow").activeSelf);
                Assert.True(phone.Find("PlayerCard/Magnet").activeSelf);
                Assert.Equal(1f, phone.Find("GrabberCollider").GetComponent<BoxCollider>().size.y);
            }
        }

        [Fact]
        public void OnAThemeNotBoughtTheClockButtonCannotBePressedAndItsTooltipSaysWhy()
        {
            using (var run = new HostRun())
            {
                // GAME_CHECKIP comes from the environment of the HostRun start. Watching the ad
                // leaves the Holographic theme in use but not bought.
                string output = run.Play(new Dictionary<string, string> { { "GAME_CHECKIP", "on" } }, START.Concat(new[]
                {
                    "press ShopButton", "wait 2", "press HolographicWatchAdButton", "wait 16", "press ShopBackButton", "wait 3", "show",
                    "press ClockButton", "wait 1", "show"
                }).ToArray());
                // Each command is echoed after "> ", so the output is cut from the last echo of
                // that command onward.
                string back = output.Substring(output.LastIndexOf("> press ShopBackButton"));
                string clock = output.Substring(output.LastIndexOf("> press ClockButton"));
                Assert.Contains("Holographic state set to TempUsage", output);
                // Only the text between the return from the shop and the clock press is checked,
                // so no tooltip shows before the press.
                Assert.DoesNotContain("Tooltip:", back.Substring(0, back.IndexOf("> press ClockButton")));
                Assert.Contains("Tooltip: Purchase theme to remove ads and enable clock!", clock);
                // The press is refused, and the box stays on the settings panel.
                Assert.DoesNotContain("ClockButton pressed", clock);
                Assert.Contains("UndoButtonLabel: Undo", clock);
            }
        }

        [Fact]
        public void AButtonHeldDownWhileItsClickHidesItLeavesTheOtherButtonsWorking()
        {
            if (GameInProcess.InOwnContext(this))
                return;
            using (var phone = new GameInProcess())
            {
                phone.Play(new[] { "checkip on" }.Concat(START).Concat(new[] { "press ShopButton", "wait 2" }).ToArray());
                Vector3 button = phone.Find("MagicWatchAdButton").transform.position;
                Bounds grabber = phone.Find("GrabberCollider").GetComponent<Collider>().bounds;
                // This is the offset from the card's origin to the centre of its grabber collider.
                // Taking it away puts the collider's centre, not the card's origin, over the
                // button.
                Vector3 side = (grabber.min + grabber.max) / 2f - phone.Find("PlayerCard").transform.position;
                // The collider is lowered to 0.005 above the button and held there while the click
                // hides the button, then lifted 0.3 away.
                phone.Play(string.Format(CultureInfo.InvariantCulture, "card {0} {1} {2}", button.x - side.x, button.y + 0.005f, button.z - side.z),
                    "wait 15", string.Format(CultureInfo.InvariantCulture, "card {0} {1} {2}", button.x - side.x, button.y + 0.3f, button.z - side.z));
                Assert.Contains("UndoButtonLabel: Undo", phone.Play("press ShopBackButton", "wait 3", "show"));
            }
        }

        [Fact]
        public void ATurnToTheSamePanelCutShortLeavesNoCopyOfThePanel()
        {
            if (GameInProcess.InOwnContext(this))
                return;
            using (var phone = new GameInProcess())
            {
                phone.Play(START);
                // 0.6 seconds into the turn to the clock panel, its copy exists.
                phone.Play("press ClockButton", "wait 2", "press ClockActivateButton", "wait 0.6");
                Assert.Contains(EngineHost.AllObjects, go => go.name == "ClockPanel(Clone)");
                // Another turn asked for meanwhile, as a skin change that takes the clock away asks.
                SettingsController.Instance.Rotator.RotateToPanel(PanelType.Settings);
                // After the other turn, no copy of the clock panel is left behind.
                phone.Play("wait 2");
                Assert.DoesNotContain(EngineHost.AllObjects, go => go.name == "ClockPanel(Clone)");
            }
        }

        [Fact]
        public void AHintSwitchRaisesTheLegalSquaresOfAPieceOfItsColourOnly()
        {
            if (GameInProcess.InOwnContext(this))
                return;
            using (var phone = new GameInProcess())
            {
                phone.Play(START);
                // Only the switch that was flipped reports a change.
                string flip = phone.Play("flip BlackHintsToggle on", "wait 1");
                Assert.Contains("BlackHintsToggle toggled on", flip);
                Assert.DoesNotContain("WhiteHintsToggle", flip);
                phone.Play("card d7 0.3", "card d7 0.1", "wait 1", "card d7 0.3", "wait 2");
                // The black pawn still on its start square raises its own square and both squares
                // ahead.
                Assert.Equal(new[] { "d5", "d6", "d7" }, phone.Raised());
                // The d7 pawn is set back down, and a white pawn is lifted while only black hints
                // are on.
                phone.Play("card d7 0.1", "wait 1", "card d7 0.3", "wait 1", "card e2 0.3", "card e2 0.1", "wait 1", "card e2 0.3", "wait 2");
                Assert.Empty(phone.Raised());
                // The lifted e2 pawn is held by the card, so Board shows its square empty.
                Assert.Equal("rnbqkbnr/pppppppp/......../......../......../......../PPPP.PPP/RNBQKBNR", phone.Board);
            }
        }

        [Fact]
        public void AfterTheAdTheArmInTheBoxInViewReplaysItsReachFor1Point6Seconds()
        {
            if (GameInProcess.InOwnContext(this))
                return;
            using (var phone = new GameInProcess())
            {
                phone.Play("checkip on");
                phone.Play(START);
                phone.Play("press ShopButton", "wait 2", "press MagicWatchAdButton");
                var blackScreen = phone.Find("AdBlackScreen");
                // This polls in 0.05-second steps, up to 400 times (20 seconds), until the black
                // screen appears.
                for (int i = 0; i < 400 && !blackScreen.activeSelf; i++)
                    phone.Play("wait 0.05");
                // 1.2 seconds after it appears is inside the 1.6 seconds of the replay, and 1.8
                // seconds after is past it.
                phone.Play("wait 1.2");
                Assert.True(blackScreen.activeSelf);
                phone.Play("wait 0.6");
                Assert.False(blackScreen.activeSelf);
            }
        }

        [Fact]
        public void ZeroGravityFreesThePiecesAndTheSwitchesComeBackWithTheSession()
        {
            // Each method runs in its own load context with new statics. The second one starts
            // with nextStart, so it skips Clean and reads the data folder the first one left.
            GameInProcess.InOwnContext(this, nameof(FirstStartWithZeroGravity));
            GameInProcess.InOwnContext(this, nameof(NextStartTakesTheSession));
        }

        public void FirstStartWithZeroGravity()
        {
            var first = new GameInProcess();
            first.Play(START);
            first.Play("flip WhiteHintsToggle on", "wait 1", "press ModesButton", "wait 2", "flip ZeroGravityToggle on", "wait 1");
            // -0.0001 is the downward force with zero gravity on, and -4 is the force once it is
            // off again.
            Assert.Equal(-0.0001f, first.Find("pawnWhite_01").GetComponent<ParentRelativeForce>().force.y);
            first.Play("flip ZeroGravityToggle off", "wait 1");
            Assert.Equal(-4f, first.Find("pawnWhite_01").GetComponent<ParentRelativeForce>().force.y);
            first.Play("flip ZeroGravityToggle on", "wait 1");
            // Quit is called instead of Dispose, because Dispose would also remove the data folder
            // the next start needs.
            first.Scene.Quit();
        }

        public void NextStartTakesTheSession()
        {
            using (var second = new GameInProcess(nextStart: true))
            {
                string start = second.Play(START);
                Assert.Contains("Feature ZeroGravity is enabled", start);
                // Zero gravity and the hint switches come back with the saved session, and the
                // white hints work at once on the first pawn lifted.
                Assert.Equal(-0.0001f, second.Find("kingBlack").GetComponent<ParentRelativeForce>().force.y);
                Assert.True(second.Find("WhiteHintsToggle").GetComponent<UIToggle3D>().IsEnabled);
                Assert.False(second.Find("BlackHintsToggle").GetComponent<UIToggle3D>().IsEnabled);
                second.Play("card e2 0.3", "card e2 0.1", "wait 1", "card e2 0.3", "wait 2");
                Assert.Equal(new[] { "e2", "e3", "e4" }, second.Raised());
            }
        }

        [Fact]
        public void UndoAndRedoWalkBackAndForthAndANewMoveDropsWhatWasUndone()
        {
            if (GameInProcess.InOwnContext(this))
                return;
            using (var phone = new GameInProcess())
            {
                phone.Play(START);
                phone.Play(Moves("e2 e4", "d7 d5"));
                // Two undos take back both moves and return to FIRST.
                phone.Play("press UndoButton", "wait 1", "press UndoButton", "wait 1");
                Assert.Equal(FIRST, phone.Board);
                Assert.Contains("Undo", phone.Sounds);
                phone.Play("press RedoButton", "wait 1", "press RedoButton", "wait 1");
                Assert.Equal("rnbqkbnr/ppp.pppp/......../...p..../....P.../......../PPPP.PPP/RNBQKBNR", phone.Board);
                Assert.Contains("Redo", phone.Sounds);

                // After one undo, a new black move replaces d7-d5, so the redo that follows has
                // nothing left to bring back.
                phone.Play("press UndoButton", "wait 1");
                phone.Play(Move("g8", "f6"));
                phone.Play("press RedoButton", "wait 1");
                Assert.Equal("rnbqkb.r/pppppppp/.....n../......../....P.../......../PPPP.PPP/RNBQKBNR", phone.Board);
            }
        }

        [Fact]
        public void ResetPutsEveryPieceBackOnItsSquareInTheCurrentMode()
        {
            if (GameInProcess.InOwnContext(this))
                return;
            using (var phone = new GameInProcess())
            {
                phone.Play(START);
                phone.Play("press ModesButton", "wait 2", "press PawnsButton", "wait 2", "press ModesBackButton", "wait 2");
                phone.Play(Moves("e2 e4", "d7 d5", "a2 a3"));
                Assert.Equal("......../ppp.pppp/......../...p..../....P.../P......./.PPP.PPP/........", phone.Board);
                // Reset brings back the Pawns setup, the mode in use, not the classic position.
                phone.Play("press ResetButton", "wait 2");
                Assert.Equal(PAWNS, phone.Board);
                Assert.Contains("Reset", phone.Sounds);
            }
        }

        [Fact]
        public void AGameModeSetsItsPiecesTheOthersLeaveAndUndoGoesBackToTheModeBefore()
        {
            if (GameInProcess.InOwnContext(this))
                return;
            using (var phone = new GameInProcess())
            {
                phone.Play(START);
                phone.Play("press ModesButton", "wait 2", "press PawnsButton", "wait 2");
                Assert.Equal(PAWNS, phone.Board);
                string hp = phone.Play("press HPButton", "wait 2");
                Assert.Contains("Current game mode setted to HP", hp);
                Assert.DoesNotContain("Exception", hp);
                string hpBoard = phone.Board;
                // The HP mode puts 20 pieces on the board.
                Assert.Equal(20, hpBoard.Count(char.IsLetter));
                phone.Play("press ClassicButton", "wait 2");
                Assert.Equal(FIRST, phone.Board);

                // Pressing Classic again while it is already set adds no undo step: one Undo
                // already returns the HP board, and a second Undo returns the Pawns board.
                phone.Play("press ClassicButton", "wait 2", "press ModesBackButton", "wait 2", "press UndoButton", "wait 1");
                Assert.Equal(hpBoard, phone.Board);
                phone.Play("press UndoButton", "wait 1");
                Assert.Equal(PAWNS, phone.Board);
            }
        }

        [Fact]
        public void InPawnsAPawnOnTheLastRankBecomesTheNextTypeInTurn()
        {
            if (GameInProcess.InOwnContext(this))
                return;
            using (var phone = new GameInProcess())
            {
                phone.Play(START);
                phone.Play("press ModesButton", "wait 2", "press PawnsButton", "wait 2");
                phone.Play(Moves("e2 e8", "d7 d1", "d2 d8", "f2 f6"));
                // White's first promoted pawn (e8) becomes a queen and its second (d8) a bishop,
                // and black's first (d1) becomes a queen. f6 is not a last rank, so that pawn
                // stays a pawn.
                Assert.Equal("...BQ.../ppp.pppp/.....P../......../......../......../PPP...PP/...q....", phone.Board);
            }
        }
    }
}
