using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Loader;

using Xunit;

namespace Tests
{
    /// <summary>
    /// The settings box from the start command: it appears with its marker, its buttons turn it to
    /// their panels, its switches give move hints and zero gravity and come back with the session,
    /// Undo, Redo and Reset, and the game modes.
    /// </summary>
    public class SettingsBoxTests
    {
        private static readonly string[] START =
        {
            "tap HaveMarkerButton", "tap StartButton", "track board on", "wait 4", "track settings on", "track card on", "wait 3"
        };

        private const string FIRST = "rnbqkbnr/pppppppp/......../......../......../......../PPPPPPPP/RNBQKBNR";
        private const string PAWNS = "......../pppppppp/......../......../......../......../PPPPPPPP/........";

        /// <summary>The card takes the piece on one square and puts it down on another.</summary>
        private static string[] Move(string from, string to)
        {
            return new[] { "card " + from + " 0.3", "card " + from + " 0.1", "wait 1", "card " + to + " 0.3", "card " + to + " 0.1", "wait 1", "card " + to + " 0.3" };
        }

        private static string[] Moves(params string[] fromTo)
        {
            return fromTo.SelectMany(move => Move(move.Substring(0, 2), move.Substring(3))).ToArray();
        }

        [Fact]
        public void TheBoxOpensOnTheSettingsPanelWhenItsMarkerIsSeenAndHidesWhenLost()
        {
            using (var phone = new Phone())
            {
                string before = phone.Play("tap HaveMarkerButton", "tap StartButton", "track board on", "wait 4", "show");
                string seen = phone.Play("track settings on", "wait 3", "show");
                string lost = phone.Play("track settings off", "wait 1", "show");
                Assert.DoesNotContain("ButtonLabel", before);
                foreach (string label in new[] { "UndoButtonLabel: Undo", "RedoButtonLabel: Redo", "ResetButtonLabel: Reset", "PlacementIndicatorsLabel: Placement indicators",
                    "WhiteHintsToggleLabel: White", "BlackHintsToggleLabel: Black", "ModesButtonLabel: Modes", "ShopButtonLabel: Shop", "ConnectButtonLabel: Lobby" })
                    Assert.Contains(label, seen);
                Assert.DoesNotContain("ClassicButtonLabel", seen);
                Assert.Contains("SettingsAppear", phone.Sounds);
                Assert.DoesNotContain("ButtonLabel", lost);
            }
        }

        [Fact]
        public void APanelsButtonTurnsTheBoxToItAndBackTurnsItToSettings()
        {
            using (var phone = new Phone())
            {
                phone.Play(START);
                phone.Play(phone.Above("ModesButton", 0.3f), "wait 1");
                Assert.True(phone.Find("PlayerCard/Arrow").activeSelf);
                Assert.False(phone.Find("PlayerCard/Magnet").activeSelf);
                Assert.True(phone.Component("GrabberCollider", "UnityEngine.BoxCollider").size.y > 1f);

                int heard = phone.Sounds.Count;
                string modes = phone.Play("press ModesButton", "wait 2", "show");
                Assert.Contains("Android: vibrate(50)", modes);
                Assert.Contains("ClassicButtonLabel: Classic", modes);
                Assert.Contains("RestartClassicLabel: Restart classic", modes);
                Assert.Contains("ZeroGravityToggleLabel: Zero G", modes);
                Assert.DoesNotContain("UndoButtonLabel", modes);
                Assert.Equal(new[] { "ButtonClicked", "SettingsAppear" }, phone.Sounds.Skip(heard));

                string back = phone.Play("press ModesBackButton", "wait 2", "show", "card e2 0.3", "wait 1");
                Assert.Contains("UndoButtonLabel: Undo", back);
                Assert.DoesNotContain("ClassicButtonLabel", back);
                Assert.False(phone.Find("PlayerCard/Arrow").activeSelf);
                Assert.True(phone.Find("PlayerCard/Magnet").activeSelf);
                Assert.Equal(1f, phone.Component("GrabberCollider", "UnityEngine.BoxCollider").size.y);
            }
        }

        [Fact]
        public void OnAThemeNotBoughtTheClockButtonCannotBePressedAndItsTooltipSaysWhy()
        {
            using (var run = new HostRun())
            {
                string output = run.Play(new Dictionary<string, string> { { "GAME_CHECKIP", "on" } }, START.Concat(new[]
                {
                    "press ShopButton", "wait 2", "press HolographicWatchAdButton", "wait 16", "press ShopBackButton", "wait 3", "show",
                    "press ClockButton", "wait 1", "show"
                }).ToArray());
                string back = output.Substring(output.LastIndexOf("> press ShopBackButton"));
                string clock = output.Substring(output.LastIndexOf("> press ClockButton"));
                Assert.Contains("Holographic state set to TempUsage", output);
                Assert.DoesNotContain("Tooltip:", back.Substring(0, back.IndexOf("> press ClockButton")));
                Assert.Contains("Tooltip: Purchase theme to remove ads and enable clock!", clock);
                Assert.DoesNotContain("ClockButton pressed", clock);
                Assert.Contains("UndoButtonLabel: Undo", clock);
            }
        }

        [Fact]
        public void AHintSwitchRaisesTheLegalSquaresOfAPieceOfItsColourOnly()
        {
            using (var phone = new Phone())
            {
                phone.Play(START);
                string flip = phone.Play("flip BlackHintsToggle on", "wait 1");
                Assert.Contains("BlackHintsToggle toggled on", flip);
                Assert.DoesNotContain("WhiteHintsToggle", flip);
                phone.Play("card d7 0.3", "card d7 0.1", "wait 1", "card d7 0.3", "wait 2");
                Assert.Equal(new[] { "d5", "d6", "d7" }, phone.Raised());
                phone.Play("card d7 0.1", "wait 1", "card d7 0.3", "wait 1", "card e2 0.3", "card e2 0.1", "wait 1", "card e2 0.3", "wait 2");
                Assert.Empty(phone.Raised());
                Assert.Equal("rnbqkbnr/pppppppp/......../......../......../......../PPPP.PPP/RNBQKBNR", phone.Board);
            }
        }

        [Fact]
        public void ZeroGravityFreesThePiecesAndTheSwitchesComeBackWithTheSession()
        {
            using (var first = new Phone())
            {
                first.Play(START);
                first.Play("flip WhiteHintsToggle on", "wait 1", "press ModesButton", "wait 2", "flip ZeroGravityToggle on", "wait 1");
                Assert.Equal(-0.0001f, first.Component("pawnWhite_01", "ParentRelativeForce").force.y);
                first.Play("flip ZeroGravityToggle off", "wait 1");
                Assert.Equal(-4f, first.Component("pawnWhite_01", "ParentRelativeForce").force.y);
                first.Play("flip ZeroGravityToggle on", "wait 1");
                first.Quit();

                using (var second = new Phone(first.DataPath))
                {
                    string start = second.Play(START);
                    Assert.Contains("Feature ZeroGravity is enabled", start);
                    Assert.Equal(-0.0001f, second.Component("kingBlack", "ParentRelativeForce").force.y);
                    Assert.True(second.Component("WhiteHintsToggle", "UIToggle3D").IsEnabled);
                    Assert.False(second.Component("BlackHintsToggle", "UIToggle3D").IsEnabled);
                    second.Play("card e2 0.3", "card e2 0.1", "wait 1", "card e2 0.3", "wait 2");
                    Assert.Equal(new[] { "e2", "e3", "e4" }, second.Raised());
                }
            }
        }

        [Fact]
        public void UndoPutsTheLastMoveBackAndRedoPlaysItAgain()
        {
            using (var phone = new Phone())
            {
                phone.Play(START);
                phone.Play("press UndoButton", "press RedoButton", "wait 1");
                Assert.DoesNotContain("Undo", phone.Sounds);
                Assert.DoesNotContain("Redo", phone.Sounds);
                Assert.Equal(FIRST, phone.Board);

                phone.Play(Moves("e2 e4", "d7 d5"));
                phone.Play("press UndoButton", "wait 1");
                Assert.Equal("rnbqkbnr/pppppppp/......../......../....P.../......../PPPP.PPP/RNBQKBNR", phone.Board);
                Assert.Contains("Undo", phone.Sounds);
                phone.Play("press RedoButton", "wait 1");
                Assert.Equal("rnbqkbnr/ppp.pppp/......../...p..../....P.../......../PPPP.PPP/RNBQKBNR", phone.Board);
                Assert.Contains("Redo", phone.Sounds);
            }
        }

        [Fact]
        public void UndoAndRedoWalkBackAndForthAndANewMoveDropsWhatWasUndone()
        {
            using (var phone = new Phone())
            {
                phone.Play(START);
                phone.Play(Moves("e2 e4", "d7 d5"));
                phone.Play("press UndoButton", "wait 1", "press UndoButton", "wait 1");
                Assert.Equal(FIRST, phone.Board);
                phone.Play("press RedoButton", "wait 1", "press RedoButton", "wait 1");
                Assert.Equal("rnbqkbnr/ppp.pppp/......../...p..../....P.../......../PPPP.PPP/RNBQKBNR", phone.Board);

                phone.Play("press UndoButton", "wait 1");
                phone.Play(Move("g8", "f6"));
                phone.Play("press RedoButton", "wait 1");
                Assert.Equal("rnbqkb.r/pppppppp/.....n../......../....P.../......../PPPP.PPP/RNBQKBNR", phone.Board);
            }
        }

        [Fact]
        public void ResetPutsEveryPieceBackOnItsSquareInTheCurrentMode()
        {
            using (var phone = new Phone())
            {
                phone.Play(START);
                phone.Play("press ModesButton", "wait 2", "press PawnsButton", "wait 2", "press ModesBackButton", "wait 2");
                phone.Play(Moves("e2 e4", "d7 d5", "a2 a3"));
                Assert.Equal("......../ppp.pppp/......../...p..../....P.../P......./.PPP.PPP/........", phone.Board);
                phone.Play("press ResetButton", "wait 2");
                Assert.Equal(PAWNS, phone.Board);
                Assert.Contains("Reset", phone.Sounds);
            }
        }

        [Fact]
        public void AGameModeSetsItsPiecesTheOthersLeaveAndUndoGoesBackToTheModeBefore()
        {
            using (var phone = new Phone())
            {
                phone.Play(START);
                phone.Play("press ModesButton", "wait 2", "press PawnsButton", "wait 2");
                Assert.Equal(PAWNS, phone.Board);
                string hp = phone.Play("press HPButton", "wait 2");
                Assert.Contains("Current game mode setted to HP", hp);
                Assert.DoesNotContain("Exception", hp);
                string hpBoard = phone.Board;
                Assert.Equal(20, hpBoard.Count(char.IsLetter));
                phone.Play("press ClassicButton", "wait 2");
                Assert.Equal(FIRST, phone.Board);

                phone.Play("press ClassicButton", "wait 2", "press ModesBackButton", "wait 2", "press UndoButton", "wait 1");
                Assert.Equal(hpBoard, phone.Board);
                phone.Play("press UndoButton", "wait 1");
                Assert.Equal(PAWNS, phone.Board);
            }
        }

        [Fact]
        public void InPawnsAPawnOnTheLastRankBecomesTheNextTypeInTurn()
        {
            using (var phone = new Phone())
            {
                phone.Play(START);
                phone.Play("press ModesButton", "wait 2", "press PawnsButton", "wait 2");
                phone.Play(Moves("e2 e8", "d7 d1", "d2 d8", "f2 f6"));
                Assert.Equal("...BQ.../ppp.pppp/.....P../......../......../......../PPP...PP/...q....", phone.Board);
            }
        }

        /// <summary>
        /// One start of the game in this process, in a load context of its own so that the game's
        /// statics are its own too. Beside what the commands print it gives what no print shows:
        /// the sounds played, the raised squares, the objects' state.
        /// </summary>
        private sealed class Phone : IDisposable
        {
            private readonly AssemblyLoadContext context = new AssemblyLoadContext("phone", true);
            private readonly Assembly game;
            private readonly Type sceneType;
            private readonly dynamic scene;
            private readonly dynamic commands;
            private readonly StringWriter output = new StringWriter();
            private readonly HashSet<object> heard = new HashSet<object>();
            private readonly dynamic soundManager;
            private readonly bool ownsData;
            private bool quit;

            /// <summary>The sounds played so far, by type, in order.</summary>
            public readonly List<string> Sounds = new List<string>();

            public string DataPath { get; }

            /// <summary>A start with a data folder of its own, or with that of an earlier start.</summary>
            public Phone(string dataPath = null)
            {
                ownsData = dataPath == null;
                DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(DataPath);
                AppContext.SetSwitch("System.Runtime.Serialization.EnableUnsafeBinaryFormatterSerialization", true);

                // The formatter caches the types it met, so each start takes its own.
                context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "System.Runtime.Serialization.Formatters.dll"));
                game = context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "Assembly-CSharp.dll"));
                var host = context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "host.dll"));
                Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
                Type application = game.GetType("UnityEngine.Application");
                application.GetProperty("version").SetValue(null, game.GetType("BuildConfiguration.BuildConfig").GetField("VERSION").GetValue(null));
                var log = application.GetEvent("logMessageReceived");
                var parameters = log.EventHandlerType.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
                var write = Expression.Call(Expression.Constant(output), typeof(TextWriter).GetMethod("WriteLine", new[] { typeof(string) }), parameters[0]);
                log.AddEventHandler(null, Expression.Lambda(log.EventHandlerType, write, parameters).Compile());

                sceneType = host.GetType("Host.Scene");
                scene = Activator.CreateInstance(sceneType);
                InContext(() => scene.Build());
                commands = Activator.CreateInstance(host.GetType("Host.Commands"), (object)scene, output);
                soundManager = Find("GameManagers").transform;
                game.GetType("UnityEngine.EngineHost").GetEvent("FrameStarted").AddEventHandler(null, (Action)Listen);
            }

            /// <summary>Runs the commands; gives what they and the game printed.</summary>
            public string Play(params string[] lines)
            {
                var start = output.GetStringBuilder().Length;
                foreach (string line in lines)
                    InContext(() => commands.Run(line));
                Listen();
                return output.ToString().Substring(start);
            }

            /// <summary>The board as Board holds it, rank 8 first, ranks parted by '/'.</summary>
            public string Board
            {
                get { return string.Join("/", ((string)sceneType.GetMethod("BoardText").Invoke(null, null)).Split('\n').Take(8).Select(rank => rank.Substring(2))); }
            }

            /// <summary>The squares whose cubes stand raised on the board.</summary>
            public string[] Raised()
            {
                var squares = new List<string>();
                foreach (dynamic cube in Find("DefaultBoard").transform)
                {
                    string name = cube.name;
                    if (name.StartsWith("Cube") && cube.localPosition.y > -0.4f)
                        squares.Add("" + (char)('a' + name[4] - '0') + (char)(name[5] + 1));
                }
                squares.Sort(StringComparer.Ordinal);
                return squares.ToArray();
            }

            /// <summary>An object by its name, or by a path of names ("PlayerCard/Arrow": the first Arrow under PlayerCard).</summary>
            public dynamic Find(string path)
            {
                string[] names = path.Split('/');
                var all = (IEnumerable)game.GetType("UnityEngine.EngineHost").GetProperty("AllObjects").GetValue(null);
                dynamic found = all.Cast<dynamic>().First(go => go.name == names[0]);
                foreach (string name in names.Skip(1))
                    found = Descendant(found.transform, name).gameObject;
                return found;
            }

            private static dynamic Descendant(dynamic parent, string name)
            {
                foreach (dynamic child in parent)
                {
                    dynamic found = child.name == name ? child : Descendant(child, name);
                    if (found != null)
                        return found;
                }
                return null;
            }

            public dynamic Component(string objectName, string type)
            {
                return Find(objectName).GetComponent(game.GetType(type));
            }

            /// <summary>The command that holds the card that high above the control.</summary>
            public string Above(string control, float height)
            {
                dynamic position = Find(control).transform.position;
                return string.Format(CultureInfo.InvariantCulture, "card {0} {1} {2}", position.x, position.y + height, position.z);
            }

            public void Quit()
            {
                if (!quit)
                    InContext(() => scene.Quit());
                quit = true;
            }

            public void Dispose()
            {
                Quit();
                context.Unload();
                if (ownsData)
                {
                    try
                    {
                        Directory.Delete(DataPath, true);
                    }
                    catch (IOException)
                    {
                    }
                }
            }

            /// <summary>
            /// Names met while the game runs (the formatter's types) are looked up in this start's context.
            /// </summary>
            private void InContext(Action action)
            {
                using (context.EnterContextualReflection())
                    action();
            }

            /// <summary>Each sound plays on an object of its own under the sound manager while it lasts.</summary>
            private void Listen()
            {
                foreach (dynamic sound in soundManager)
                {
                    string name = sound.name;
                    if (name.StartsWith("Sound ") && heard.Add((object)sound))
                        Sounds.Add(name.Substring(6));
                }
            }
        }
    }
}
