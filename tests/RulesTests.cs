/*
 * Checks the board rules straight against the static Board grid, with no scene built except in the
 * last test. Put registers inactive pieces on named squares. Moves turns MovesControl's legal
 * targets back into square names in sorted order, so each expected string lists squares
 * alphabetically. The constructor empties every square before each test, so no test sees another
 * test's pieces.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Xunit;

namespace Tests
{
    /// <summary>
    /// The board's rules as the game uses them: squares and their arithmetic, the legal moves that
    /// MovesControl gives a piece among others on Board, and Board's square conversions.
    /// In the test process itself, on Board's static grid, so these run one after another.
    /// </summary>
    [Collection("Board")]
    public class RulesTests
    {
        /// <summary>
        /// Every object Put creates is added here; the list is static, so it lasts across tests.
        /// </summary>
        private static readonly List<GameObject> placed = new List<GameObject>();

        /// <summary>
        /// xUnit builds a new instance for each test, so this clearing runs before each one;
        /// without it, pieces left on the static grid would block or be captured in later move
        /// lists.
        /// </summary>
        public RulesTests()
        {
            for (int x = 0; x < Board.SIZE; x++)
            {
                for (int y = 0; y < Board.SIZE; y++)
                    Board.RemovePieceOnBoard(new BoardPoint(x, y));
            }
        }

        /// <summary>
        /// A piece registered on a square of Board, as ChessPiece.SetCustomCurrentPoint does; its
        /// object stays inactive, so nothing but its colour and type matter.
        /// </summary>
        private static void Put(string square, ChessColor color, ChessType type = ChessType.Pawn)
        {
            var go = new GameObject(square);
            go.SetActive(false);
            placed.Add(go);
            var piece = go.AddComponent<ChessPiece>();
            piece.chessColor = color;
            piece.chessType = type;
            Board.SetPieceOnBoard(Point(square), piece);
        }

        private static BoardPoint Point(string square)
        {
            // The file letter gives X and the rank digit gives Y, counting from zero: "e2" gives
            // (4, 1).
            return new BoardPoint(square[0] - 'a', square[1] - '1');
        }

        private static string Moves(string square, ChessType type, ChessColor color)
        {
            // Each target becomes a file letter and a 1-based rank, so (4, 3) gives "e4". The
            // names are sorted so the result does not depend on the order the moves were found; no
            // moves gives "".
            return string.Join(" ", MovesControl.GetAvailableMoves(Point(square), type, color)
                .Select(p => "" + (char)('a' + p.X) + (p.Y + 1)).OrderBy(s => s));
        }

        [Fact]
        public void PointsAddScaleCompareAndMeasureInKingSteps()
        {
            // (1, -1) * 2 is (2, -2), and added to (2, 3) that gives (4, 1).
            var point = new BoardPoint(2, 3) + new BoardPoint(1, -1) * 2;
            Assert.Equal(new BoardPoint(4, 1), point);
            Assert.Equal(new BoardPoint(1, 4), new BoardPoint(2, 3) - new BoardPoint(1, -1));
            // From (0,0) to (7,3) the file difference is 7 and the rank difference is 3, and the
            // larger one, 7, is the king-step count.
            Assert.Equal(7, new BoardPoint(0, 0).DistanceTo(new BoardPoint(7, 3)));
            Assert.False(new BoardPoint(8, 0).IsReal);
            Assert.False(BoardPoint.UNREAL_POINT.IsReal);
            Assert.Equal(point, new BoardPoint(point.ToVector()));
        }

        [Fact]
        public void PawnStepsTwiceOnlyFromItsStartAndTakesOnlyEnemiesDiagonally()
        {
            Put("e2", ChessColor.White);
            Put("d3", ChessColor.Black);
            Put("f3", ChessColor.White);
            // Two steps are allowed from the start rank; d3 holds an enemy and is taken
            // diagonally, while f3 holds a white piece and is left out.
            Assert.Equal("d3 e3 e4", Moves("e2", ChessType.Pawn, ChessColor.White));
            Put("e5", ChessColor.Black);
            // This black pawn is not on its start rank, so it moves one square down the board
            // only.
            Assert.Equal("e4", Moves("e5", ChessType.Pawn, ChessColor.Black));
            Put("e4", ChessColor.White);
            // A piece straight ahead blocks a pawn even when it is an enemy.
            Assert.Equal("", Moves("e5", ChessType.Pawn, ChessColor.Black));
        }

        [Fact]
        public void LinesStopAtThePieceInTheWayAndTakeItOnlyWhenItIsAnEnemy()
        {
            Put("a1", ChessColor.White, ChessType.Rook);
            Put("a3", ChessColor.Black);
            Put("c1", ChessColor.White);
            // The line stops at the enemy on a3, which is included, and just before the own piece
            // on c1, which is not.
            Assert.Equal("a2 a3 b1", Moves("a1", ChessType.Rook, ChessColor.White));
            Put("b2", ChessColor.Black);
            Assert.Equal("a2 a3 b1 b2", Moves("a1", ChessType.Queen, ChessColor.White));
            // The own piece on a3 is left out, the enemies on a1 and c1 are taken, and the long
            // diagonal is open up to h8.
            Assert.Equal("a1 c1 c3 d4 e5 f6 g7 h8", Moves("b2", ChessType.Bishop, ChessColor.Black));
        }

        [Fact]
        public void KnightAndKingKeepToTheBoardAndSpareTheirOwnSide()
        {
            Put("b1", ChessColor.White, ChessType.Knight);
            Put("d2", ChessColor.White);
            Put("c3", ChessColor.Black);
            Assert.Equal("a3 c3", Moves("b1", ChessType.Knight, ChessColor.White));
            Put("h8", ChessColor.Black, ChessType.King);
            Put("g8", ChessColor.Black);
            // g8 is held by an own piece, and the squares past the h-file and rank 8 are dropped,
            // which leaves only g7 and h7.
            Assert.Equal("g7 h7", Moves("h8", ChessType.King, ChessColor.Black));
            Assert.Empty(MovesControl.GetAvailableMoves(new BoardPoint(8, 8), ChessType.King, ChessColor.Black));
        }

        [Fact]
        public void LocalPositionsAndWorldPointsNearASquaresEdgesGiveBackTheSquare()
        {
            var holder = new GameObject("holder");
            holder.transform.position = new Vector3(2f, 0.3f, -1f);
            holder.AddComponent<ChessPiecesHolder>();
            for (int x = 0; x < Board.SIZE; x++)
            {
                for (int y = 0; y < Board.SIZE; y++)
                {
                    var point = new BoardPoint(x, y);
                    // Square centres are 0.183 apart, from -3.5 to +3.5 steps around the holder's
                    // position, so x = 0 lies 0.6405 to the left of it.
                    var center = holder.transform.position + new Vector3((x - 3.5f) * 0.183f, 0f, (y - 3.5f) * 0.183f);
                    // 0.085 is less than half of 0.183 (0.0915), so both of these corner points
                    // still lie inside the square.
                    Assert.Equal(point, Board.WorldToBoardPoint(center + new Vector3(-0.085f, 0f, -0.085f)));
                    Assert.Equal(point, Board.WorldToBoardPoint(center + new Vector3(0.085f, 0f, 0.085f)));
                    Assert.Equal(point, Board.LocalToBoardPoint(new Vector3(-19.5f + 5.55f * x, 0f, -19.5f + 5.55f * y)));
                }
            }
            Object.DestroyImmediate(holder);
            // A square off the board gives null.
            Assert.Null(Board.GetPieceOnBoard(new BoardPoint(-1, 3)));
        }

        [Fact]
        public void APieceWhoseSquareIsTakenGetsTheNearestFreeSquare()
        {
            // The outer call runs this test again in a load context of its own and returns true,
            // so this copy stops here.
            if (GameInProcess.InOwnContext(this))
                return;
            using (var phone = new GameInProcess())
            {
                phone.Play("tap HaveMarkerButton", "tap StartButton", "track board on", "wait 4");
                // The queen leaves d1 and a knight takes e1: d1 is the king's only free neighbour.
                phone.Find("queenWhite").GetComponent<ChessPiece>().SetCustomCurrentPoint(Point("d4"));
                // e1 is the king's own square, so the king has to be moved elsewhere.
                phone.Find("knightWhite_02").GetComponent<ChessPiece>().SetCustomCurrentPoint(Point("e1"));
                Assert.Equal(Point("d1"), Board.FindFreeSquareForPiece(phone.Find("kingWhite").GetComponent<ChessPiece>()));
            }
        }
    }
}
