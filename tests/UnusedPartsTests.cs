/*
 * Runs game components in this process on the engine's host loop. Each test clears the game state
 * and builds only the objects a component needs. It then runs frames for set spans of engine time
 * and checks the files, spawned objects, reported hits or click counts that result. The one-time
 * button test instead starts the whole game through a play script and adds its button to the
 * settings panel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using TMPro;
using TMPro.Examples;

using UnityEngine;
using UnityEngine.Events;

using Xunit;

namespace Tests
{
    /// <summary>
    /// The parts that nothing in the game calls, each called as its caller would: in the test
    /// process, on the engine stand-in, with just the objects the part needs (the one-time button
    /// on the game's settings box, in a load context of its own). They share the engine with the
    /// other in-process tests, so they run in the "Board" collection.
    /// </summary>
    [Collection("Board")]
    public class UnusedPartsTests : IDisposable
    {
        /// <summary>
        /// xUnit calls Dispose after each test in the class, so GameInProcess.Remove runs whether
        /// the test passed or threw.
        /// </summary>
        public void Dispose()
        {
            GameInProcess.Remove();
        }

        [Fact]
        public void TheObbExtractorCopiesTheTrackingDataSetOnceAndReportsEachRun()
        {
            // The streaming assets folder made here is deleted in finally, so later tests never
            // find this data set.
            GameInProcess.Clean();
            string source = Path.Combine(Application.streamingAssetsPath, "Vuforia");
            Directory.CreateDirectory(source);
            try
            {
                File.WriteAllText(Path.Combine(source, "Magic_Chess.xml"), "<QCARConfig/>");
                int completed = 0;
                // Each call makes a new extractor, runs its coroutine on a fresh Rotate component
                // for 0.2 s of engine time and counts each completion it reports.
                Action extract = () =>
                {
                    var extractor = new ObbExtractor();
                    extractor.ExctractCompleted += () => completed++;
                    new GameObject("Loader").AddComponent<Rotate>().StartCoroutine(extractor.ExtractObbDatasets());
                    EngineHost.Run(0.2f);
                };
                // A data set that cannot be read is not written, so the next run copies it.
                extract();
                string target = Path.Combine(GameInProcess.DataPath, "Vuforia");
                Assert.False(File.Exists(Path.Combine(target, "Magic_Chess.dat")));
                File.WriteAllBytes(Path.Combine(source, "Magic_Chess.dat"), new byte[] { 1, 2, 3 });
                extract();
                // Both runs report completion, including the first, which found no .dat and wrote
                // none.
                Assert.Equal(2, completed);
                Assert.Equal("<QCARConfig/>", File.ReadAllText(Path.Combine(target, "Magic_Chess.xml")));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(target, "Magic_Chess.dat")));

                // Changing the source after a successful copy does not overwrite the target: the
                // third run still reports completion but keeps the bytes 1, 2, 3.
                File.WriteAllBytes(Path.Combine(source, "Magic_Chess.dat"), new byte[] { 4 });
                extract();
                Assert.Equal(3, completed);
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(target, "Magic_Chess.dat")));
            }
            finally
            {
                Directory.Delete(Application.streamingAssetsPath, true);
            }
        }

        [Fact]
        public void Benchmark03SpawnsItsTextsWithTextMeshProOrWithTheLegacyTextMesh()
        {
            GameInProcess.Clean();
            var font = new Font { material = new Material("Font") };
            var pro = new GameObject("Benchmark").AddComponent<Benchmark03>();
            // By default Benchmark03 spawns TextMeshPro texts; SpawnType 1 makes legacy TextMesh
            // objects that use TheFont's material.
            pro.NumberOfNPC = 3;
            var legacy = new GameObject("LegacyBenchmark").AddComponent<Benchmark03>();
            legacy.SpawnType = 1;
            legacy.NumberOfNPC = 2;
            legacy.TheFont = font;
            // One frame is enough for both components to spawn their 3 + 2 objects.
            EngineHost.Frame();

            var texts = EngineHost.AllObjects.Select(go => go.GetComponent<TextMeshPro>()).Where(text => text != null).ToList();
            Assert.Equal(3, texts.Count);
            // Every text reads "@" at size 96, in yellow (1, 1, 0, 1).
            Assert.All(texts, text => Assert.Equal("@ 96 " + new Color(1f, 1f, 0f, 1f), text.text + " " + text.fontSize + " " + text.color));
            var meshes = EngineHost.AllObjects.Select(go => go.GetComponent<TextMesh>()).Where(text => text != null).ToList();
            Assert.Equal(2, meshes.Count);
            Assert.All(meshes, mesh => Assert.Same(font.material, mesh.GetComponent<Renderer>().sharedMaterial));
            Assert.All(meshes, mesh => Assert.Equal("@ 96", mesh.text + " " + mesh.fontSize));
        }

        [Fact]
        public void TheManipulatorReportsWhatItHitsAtMostOnceASecond()
        {
            GameInProcess.Clean();
            var manipulator = new GameObject("Manipulator");
            manipulator.AddComponent<BoxCollider>().isTrigger = true;
            manipulator.AddComponent<Rigidbody>().isKinematic = true;
            manipulator.AddComponent<ManipulatorCollisionHandler>();
            var piece = new GameObject("Piece");
            piece.AddComponent<BoxCollider>();
            piece.transform.position = new Vector3(5f, 0f, 0f);
            var hits = new List<string>();
            Action<Collider> hit = other => hits.Add(other.name + " " + Time.time.ToString("0.00"));
            // The event is static, so the handler is removed in finally to keep later tests' hits
            // out of this list.
            ManipulatorCollisionHandler.SomethingHit += hit;
            try
            {
                EngineHost.Run(0.5f);
                // Trace: the piece overlaps from 0.5 s and is reported at 0.52. It overlaps again
                // from 1.3 s, only 0.8 s after that report, and is dropped. From 2.1 s, 1.6 s
                // later, it is reported at 2.12.
                foreach (float x in new[] { 0f, 5f, 0f, 5f })
                {
                    piece.transform.position = new Vector3(x, 0f, 0f);
                    EngineHost.Run(0.4f);
                }
                piece.transform.position = Vector3.zero;
                EngineHost.Run(0.2f);
            }
            finally
            {
                ManipulatorCollisionHandler.SomethingHit -= hit;
            }
            Assert.Equal(new[] { "Piece 0.52", "Piece 2.12" }, hits);
        }

        [Fact]
        public void AOneTimeButtonFiresOnceAndStaysDownUntilItIsActiveAgain()
        {
            if (GameInProcess.InOwnContext(this))
                return;
            using (var game = new GameInProcess())
            {
                // Tracks the board, settings and card so the settings panel exists and the card
                // can be moved over it.
                game.Play("tap HaveMarkerButton", "tap StartButton", "track board on", "wait 4", "track settings on", "wait 3", "track card on", "wait 1");
                var panel = EngineHost.AllObjects.First(go => go.name == "SettingsPanel");
                var go = new GameObject("OneTimeButton");
                // The object stays inactive while it is parented, placed, put on layer 16 and
                // given its parts, and is switched on only after OnClick has its listener.
                go.SetActive(false);
                go.transform.SetParent(panel.transform, false);
                go.transform.localPosition = new Vector3(0.15f, 0f, 0f);
                go.layer = 16;
                var mesh = new GameObject("OneTimeButtonMesh").transform;
                mesh.SetParent(go.transform, false);
                var box = go.AddComponent<BoxCollider>();
                box.size = new Vector3(0.08f, 0.03f, 0.06f);
                box.center = new Vector3(0f, 0.015f, 0f);
                box.isTrigger = true;
                var button = go.AddComponent<UIOneTimeButton3D>();
                button.SetActive(true);
                button.OnClick = new UnityEvent();
                int clicks = 0;
                button.OnClick.AddListener(() => clicks++);
                go.SetActive(true);
                button.Active = true;

                Vector3 top = go.transform.position + Vector3.up * 0.1f;
                // Moves the card 0.1 above the button, then down to 0.005 above its origin, inside
                // the trigger box that spans y 0 to 0.03. It holds there for 0.2 s, lifts the card
                // again and waits 1 s.
                Action press = () =>
                {
                    game.Scene.MoveCard(top);
                    game.Scene.MoveCard(go.transform.position + Vector3.up * 0.005f);
                    EngineHost.Run(0.2f);
                    game.Scene.MoveCard(top);
                    EngineHost.Run(1f);
                };
                press();
                Assert.Equal(1, clicks);
                // After its one click the button clears Active, and its mesh stays pressed at
                // -0.04.
                Assert.False(button.Active);
                Assert.Equal(-0.04f, mesh.localPosition.y, 3);
                // While Active is false a second press adds no click and the mesh does not move.
                press();
                Assert.Equal(1, clicks);
                Assert.Equal(-0.04f, mesh.localPosition.y, 3);

                // Setting Active again lets the mesh rise back to 0 within a second, and the next
                // press clicks again.
                button.Active = true;
                EngineHost.Run(1f);
                Assert.Equal(0f, mesh.localPosition.y, 3);
                press();
                Assert.Equal(2, clicks);
            }
        }
    }
}
