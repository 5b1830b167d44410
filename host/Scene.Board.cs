using System;
using System.Collections.Generic;

using UnityEngine;

using Vuforia;

namespace Host
{
    /// <summary>
    /// The board marker (flat, or the book with GAME_BOARD_MARKER=book): the board with its three
    /// skins, the table, and the 32 pieces.
    /// </summary>
    public partial class Scene
    {
        /// <summary>Layers of the surfaces a piece stands on (ChessPiece.SURFACE_MASK) and of the board (PlayerCardVibrations).</summary>
        private const int SURFACE_LAYER = 22;
        private const int BOARD_LAYER = 15;

        /// <summary>A piece's placeholder size in the holder's units: about 0.08 by 0.1 in the world.</summary>
        private static readonly Vector3 PIECE_SIZE = new Vector3(2.4f, 3f, 2.4f);

        private static readonly ChessType[] BACK_RANK =
        {
            ChessType.Rook, ChessType.Knight, ChessType.Bishop, ChessType.Queen,
            ChessType.King, ChessType.Bishop, ChessType.Knight, ChessType.Rook
        };

        private GameObject boardRoot;
        private GameObject arHolder;
        private GameObject piecesHolder;
        private SkinnableBoard skinnableBoard;
        private BoardRevealer boardRevealer;
        private readonly List<GameObject> pieces = new List<GameObject>();

        /// <summary>Everything that changes with the theme, for SkinsController.</summary>
        private readonly List<GameObject> skinnables = new List<GameObject>();

        private void BuildBoard()
        {
            ChessboardTrackingHandler handler;
            TrackableBehaviour trackable;
            if (Environment.GetEnvironmentVariable("GAME_BOARD_MARKER") == "book")
            {
                trackable = Marker("board", "BookTarget", out BookTrackingHandler book);
                handler = book;
            }
            else
                trackable = Marker("board", "ChessBoardTarget", out handler);
            boardRoot = trackable.gameObject;
            arHolder = Child(boardRoot, "ARHolder");
            Set(handler, "ARHolder", arHolder, "markerImage", new Texture2D());

            BuildBoardSkins();
            BuildTable();

            var revealerObject = Child(arHolder, "BoardRevealer");
            revealerObject.AddComponent<Animator>().runtimeAnimatorController = RevealController("BoardReveal");
            boardRevealer = Add<BoardRevealer>(revealerObject, "afterRevealDelay", 1f, "invisibleMaterial", new Material("Invisible"));
            if (handler is BookTrackingHandler)
                BuildBook(handler);

            piecesHolder = Child(arHolder, "ChessPieces");
            piecesHolder.transform.localScale = ONE * HOLDER_SCALE;
            for (int x = 0; x < Board.SIZE; x++)
            {
                BuildPiece(BACK_RANK[x], ChessColor.White, x, 0);
                BuildPiece(ChessType.Pawn, ChessColor.White, x, 1);
                BuildPiece(ChessType.Pawn, ChessColor.Black, x, 6);
                BuildPiece(BACK_RANK[x], ChessColor.Black, x, 7);
            }
            piecesHolder.AddComponent<ChessPiecesHolder>();
        }

        /// <summary>
        /// A board per skin (Default and Magic share one), each with its 64 square cubes.
        /// </summary>
        private void BuildBoardSkins()
        {
            var boards = Child(arHolder, "Boards");
            GameObject Skin(string name, float width)
            {
                var board = Child(boards, name);
                board.transform.localScale = ONE * HOLDER_SCALE;
                var mesh = Child(board, name + "Mesh");
                mesh.AddComponent<MeshFilter>().mesh = BlankMesh(name, new Vector3(width, 1f, width));
                mesh.AddComponent<SkinnedMeshRenderer>().materials = new[] { new Material(name), new Material(name + "Squares") };
                var cubes = new Transform[Board.SIZE * Board.SIZE];
                for (int x = 0; x < Board.SIZE; x++)
                {
                    for (int y = 0; y < Board.SIZE; y++)
                    {
                        var cube = Child(board, "Cube" + x + y, new Vector3(-19.5f + 5.55f * x, -0.5f, -19.5f + 5.55f * y));
                        Box(cube, new Vector3(5.55f, 1f, 5.55f), true, new Vector3(0f, 0.5f, 0f));
                        cube.tag = "IgnoreBoardMesh";
                        cubes[x * Board.SIZE + y] = cube.transform;
                    }
                }
                Add<BoardCubes>(board, "cubes", cubes);
                return board;
            }

            // The medieval board has the same squares in a wider frame (Board's medieval bounds).
            var defaultBoard = Skin("DefaultBoard", 52f);
            var holographicBoard = Skin("HolographicBoard", 52f);
            var medievalBoard = Skin("MedievalBoard", 60f);
            GameObject Underbox(string name)
            {
                var underbox = Child(boards, name);
                Art(underbox);
                return underbox;
            }

            skinnables.Add(boards);
            skinnableBoard = Add<SkinnableBoard>(boards,
                "defaultObject", defaultBoard, "holographicObject", holographicBoard, "medievalObject", medievalBoard,
                "imageTransform", Child(boards, "UnderboxImage").transform,
                "defaultPosition", new Vector3(0f, -0.03f, 0f), "holographicPosition", new Vector3(0f, -0.01f, 0f),
                "tableTransform", Child(boards, "TablePlace").transform,
                "defaultTablePosition", new Vector3(0f, -0.04f, 0f), "medievalTablePosition", new Vector3(0f, -0.06f, 0f),
                "bookcoverTablePosition", new Vector3(0f, -0.05f, 0f),
                "classicUnderbox", Underbox("ClassicUnderbox"), "holographicUnderbox", Underbox("HolographicUnderbox"),
                "medievalUnderbox", Underbox("MedievalUnderbox"),
                "revealMedievalUnderboxPosition", new Vector3(0f, -0.1f, 0f), "revealMedievalUnderboxScale", ONE,
                "revealHolographicUnderboxPosition", new Vector3(0f, -0.1f, 0f));
        }

        /// <summary>
        /// The surface the pieces stand on, the zone just above it where a carried piece is put down
        /// ("gameBoard"), and the table around, whose zone lets a carried piece go ("enableDetach").
        /// </summary>
        private void BuildTable()
        {
            var surface = Child(arHolder, "BoardSurface", new Vector3(0f, -0.05f, 0f));
            Box(surface, new Vector3(1.8f, 0.1f, 1.8f));
            surface.tag = "chessBoard";
            surface.layer = SURFACE_LAYER;

            var board = Child(arHolder, "GameBoard", new Vector3(0f, 0.005f, 0f));
            Box(board, new Vector3(1.6f, 0.03f, 1.6f), true);
            board.tag = "gameBoard";
            board.layer = BOARD_LAYER;

            var table = Child(arHolder, "Table", new Vector3(0f, 0.07f, 0f));
            Box(table, new Vector3(1.8f, 0.14f, 1.8f), true);
            table.tag = "enableDetach";
        }

        private void BuildPiece(ChessType type, ChessColor color, int x, int y)
        {
            string name = type.ToString().ToLower() + color;
            if (type != ChessType.King && type != ChessType.Queen)
            {
                int sameBefore = pieces.FindAll(p => p.name.StartsWith(name)).Count;
                name += "_0" + (sameBefore + 1);
            }

            var go = Child(piecesHolder, name, new Vector3(-19.5f + 5.55f * x, 0f, -19.5f + 5.55f * y));
            go.tag = "ChessPiece";
            pieces.Add(go);
            var mesh = BlankMesh(name, PIECE_SIZE);
            go.AddComponent<MeshCollider>().sharedMesh = mesh;
            // ParentRelativeForce is the piece's gravity, along the board's down.
            go.AddComponent<Rigidbody>().useGravity = false;
            Add<ParentRelativeForce>(go, "force", ParentRelativeForce.DEFAULT_FORCE);

            var defaultStrategy = Child(go, "Default");
            defaultStrategy.AddComponent<MeshFilter>().mesh = mesh;
            defaultStrategy.AddComponent<MeshRenderer>().materials = new[] { new Material(name) };
            Add<DefaultChessPieceStrategy>(defaultStrategy,
                "defaultTopPoint", Child(defaultStrategy, "TopPoint", new Vector3(0f, PIECE_SIZE.y, 0f)).transform,
                "medievalTopPoint", Child(defaultStrategy, "MedievalTopPoint", new Vector3(0f, PIECE_SIZE.y * 1.2f, 0f)).transform);

            BuildMagicStrategy(go, type, mesh);

            var shadows = Child(go, "MedievalShadows");
            shadows.AddComponent<MeshFilter>().mesh = BlankMesh(name + "Medieval", PIECE_SIZE * 1.2f);
            shadows.SetActive(false);

            Add<ChessPiece>(go, "chessUID", (color == ChessColor.White ? 0 : 16) + (type == ChessType.Pawn ? 8 : 0) + x, "chessColor", color, "chessType", type);
            go.AddComponent<StrategiesHolder>();
            Add<ChessPieceNetworkSync>(go, "teleportDistance", 0.5f);
            if (type == ChessType.Pawn)
                go.AddComponent<PawnModeComponent>();
            var topple = Child(go, "ToppleChecker");
            Box(topple, PIECE_SIZE, true, new Vector3(0f, PIECE_SIZE.y / 2f, 0f));
            topple.AddComponent<ToppleOverCollisionHandler>();
            skinnables.Add(go);
            Add<SkinnableChessPiece>(go,
                "defaultMesh", mesh, "defaultMaterial", new Material(name), "holographicMaterial", new Material(name + "Holographic"),
                "medievalMesh", BlankMesh(name + "Medieval", PIECE_SIZE * 1.2f), "medievalMaterial", new Material(name + "Medieval"),
                "medievalShadowsObject", shadows);
        }

        /// <summary>
        /// The magic strategy: a walking body, a static body, a body in pieces, its animator and mover.
        /// </summary>
        private void BuildMagicStrategy(GameObject piece, ChessType type, Mesh mesh)
        {
            var magic = Child(piece, "Magic");
            magic.SetActive(false);

            var body = Child(magic, "Body");
            Art(body, PIECE_SIZE);
            body.SetActive(false);
            var staticBody = Child(magic, "StaticBody");
            Art(staticBody, PIECE_SIZE);
            var fractured = Child(magic, "FracturedBody");
            for (int i = 0; i < 3; i++)
            {
                var chunk = Child(fractured, "Chunk" + i, new Vector3(0f, i, 0f));
                Art(chunk, PIECE_SIZE / 3f);
                Box(chunk, PIECE_SIZE / 3f, false, new Vector3(0f, PIECE_SIZE.y / 6f, 0f));
                var rigidbody = chunk.AddComponent<Rigidbody>();
                rigidbody.isKinematic = true;
                rigidbody.useGravity = false;
            }
            fractured.SetActive(false);

            var animator = body.AddComponent<Animator>();
            animator.runtimeAnimatorController = MagicPieceController(type);

            var ball = Child(magic, "SelectionBall", new Vector3(0f, PIECE_SIZE.y * 1.5f, 0f));
            var particle = Child(ball, "Particle").AddComponent<ParticleSystem>();
            var selectionBall = Add<SelectionBall>(ball, "selectionBallParticle", particle);
            ball.SetActive(false);

            var strategy = Add<MagicChessPieceStrategy>(magic,
                "defaultTopPoint", Child(magic, "TopPoint", new Vector3(0f, PIECE_SIZE.y, 0f)).transform);
            strategy.body = body;
            strategy.staticBody = staticBody;
            strategy.fracturedBody = fractured;
            strategy.animator = animator;

            object[] moverFields = { "selectionBall", selectionBall, "attackForceVectors", new List<Vector3> { new Vector3(0f, 0f, 1f), new Vector3(1f, 0f, 0f), new Vector3(0f, 0f, -1f) } };
            MagicMover mover;
            if (type == ChessType.Knight)
                mover = Add<KnightMagicMover>(magic, moverFields);
            else if (type == ChessType.Queen)
                mover = Add<QueenMagicMover>(magic, moverFields);
            else
                mover = Add<MagicMover>(magic, moverFields);

            var passer = body.AddComponent<AnimationEventPasser>();
            passer.chessStrikeEvent = new UnityEngine.Events.UnityEvent();
            passer.chessStrikeEvent.AddListener(mover.KillEnemy);
            passer.chessStrikeFinishedEvent = new UnityEngine.Events.UnityEvent();
            passer.chessStrikeFinishedEvent.AddListener(mover.StrikeFinished);
            passer.сhessToIdleEvent = new UnityEngine.Events.UnityEvent();
            passer.сhessToIdleEvent.AddListener(mover.BackToIdle);
        }

        /// <summary>
        /// A magic piece walks while isWalking is set. When it stops, it stands ready to strike if it
        /// walked to an enemy (isWalkingToKill), and strikes on attack_1..3: the strike kills the
        /// enemy (ChessStrike) and ends (ChessStrikeFinished), and the piece walks onto the square.
        /// Otherwise it ends its walk and goes back to idle (ChessToIdle).
        /// </summary>
        private static PlaceholderAnimatorController MagicPieceController(ChessType type)
        {
            var controller = Controller("Magic" + type, "Idle");
            controller.AddState("Walking", 0.5f, true);
            controller.AddState("Stopping", 0.06f, false, "StopWalking");
            controller.AddState("StopWalking", 0.3f, false, "Idle");
            controller.AddEvent("StopWalking", 0.3f, "ChessToIdle");
            controller.AddState("ReadyToStrike", 0.5f, true);
            controller.AddBool("isWalking", true, "Walking");
            controller.AddBool("isWalking", false, "Stopping", "Walking");
            controller.AddBool("isWalkingToKill", true, "ReadyToStrike", "Stopping");
            controller.AddBool("isWalkingToKill", false, "Idle", "ReadyToStrike");
            for (int i = 1; i <= 3; i++)
            {
                string attack = "Attack" + i;
                controller.AddState(attack, 0.6f, false, "Idle");
                controller.AddEvent(attack, 0.2f, "ChessStrike");
                controller.AddEvent(attack, 0.4f, "ChessStrikeFinished");
                controller.AddTrigger("attack_" + i, attack);
            }
            return controller;
        }

        /// <summary>
        /// The reveal's placeholder controller: Reveal and FullReveal fire BoardRevealer's animation
        /// events in order and go back to Idle, the revealed pose.
        /// </summary>
        private static PlaceholderAnimatorController RevealController(string name)
        {
            var controller = Controller(name, "Idle");
            controller.AddState("Reveal", 1f, false, "Idle");
            controller.AddEvent("Reveal", 0f, "Animator_BeforeReveal");
            controller.AddEvent("Reveal", 1f, "Animator_AfterReveal");
            controller.AddTrigger("Reveal", "Reveal");
            controller.AddState("FullReveal", 2f, false, "Idle");
            controller.AddEvent("FullReveal", 0f, "Animator_BeforeFullReveal");
            controller.AddEvent("FullReveal", 0.9f, "Animator_MiddleOfFullReveal");
            controller.AddEvent("FullReveal", 1.1f, "Animator_AfterMiddleOfFullReveal");
            controller.AddEvent("FullReveal", 2f, "Animator_AfterFullReveal");
            controller.AddTrigger("FullReveal", "FullReveal");
            return controller;
        }

        /// <summary>
        /// The book the board marker is printed in, in the marker's frame: its cover hinged at the
        /// board's edge and lying open (the pose the animator's Idle holds) with the depth mask and
        /// the collider that BookOpener switches as the cover turns, the cover's physics twin, and
        /// two shadow receivers. Its animator plays the reveal as the board's does.
        /// </summary>
        private void BuildBook(ChessboardTrackingHandler handler)
        {
            var bookHolder = Child(boardRoot, "BookHolder");
            var hinge = new Vector3(-0.56f, 0.03f, 0.132f);
            var cover = Child(bookHolder, "Cover", hinge);
            cover.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
            Art(cover, new Vector3(1f, 0.01f, 1f));
            var mask = Child(cover, "Mask");
            Art(mask);
            var openCollider = Child(cover, "OpenCoverCollider");
            Box(openCollider, new Vector3(0.5f, 0.01f, 1f), false, new Vector3(0.25f, 0f, 0f));
            var physicsCover = Child(bookHolder, "PhysicsCover", hinge);
            physicsCover.transform.localRotation = cover.transform.localRotation;
            Box(physicsCover, new Vector3(0.5f, 0.01f, 1f), false, new Vector3(0.25f, -0.035f, 0f));
            Add<BookOpener>(cover, "physicsBookcover", physicsCover.AddComponent<BookCollider>(), "mask", mask, "collider", openCollider);
            var receivers = new Transform[2];
            for (int i = 0; i < receivers.Length; i++)
            {
                receivers[i] = Child(bookHolder, "ShadowReceiver" + i, new Vector3(0f, 0.01f, 0f)).transform;
                Art(receivers[i].gameObject);
            }
            Set(handler, "bookAnimator", RevealController("BookReveal"), "bookHolder", bookHolder.transform, "shadowReceivers", receivers);
        }

        /// <summary>
        /// Runs after the Awakes: the camera sees the board marker where the board holder, however
        /// its handler's Awake placed it, stands at the world's origin, level and at unit scale, as
        /// Board's world measures take it (the book lies turned a quarter and is printed larger).
        /// A settings box attached to the board stands at its offsets from the holder, over the
        /// edge of this board: its contents stand further out, away from the board.
        /// </summary>
        private void PlaceBoardMarker()
        {
            Transform marker = boardRoot.transform, holder = arHolder.transform;
            marker.rotation = Quaternion.Inverse(holder.localRotation);
            marker.localScale = ONE / holder.localScale.x;
            marker.position -= holder.position;
            if (SettingsTrackingHandler.Instance is AttachedSettingsTrackingHandler)
                rotatorObject.transform.localPosition = Quaternion.Inverse(holder.localRotation) * new Vector3(0f, 0f, -0.6f);
        }
    }
}
