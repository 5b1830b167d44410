/*
 * Builds the AR camera, the GameManagers root with the game's controller components, the focus
 * helper, and the two prefabs that PhotonNetwork instantiates by name. The fields keep the
 * managers root and several controllers so that later build steps can reach them: the lobby panel
 * takes lobbyController and managers' NetworkController. BuildFocus depends on markersParent, so
 * it runs after the markers are built. BuildColliders loads "PhoneSync", so it depends on
 * BuildPrefabs having registered it.
 */
using System;
using System.Collections.Generic;

using GameBoard;

using UnityEngine;

using Vuforia;

namespace Host
{
    /// <summary>
    /// The AR camera, the game's managers and the prefabs PhotonNetwork instantiates.
    /// </summary>
    public partial class Scene
    {
        private GameObject managers;
        private CubesHighlighter cubesHighlighter;
        private SessionsManager sessionsManager;
        private LobbyController lobbyController;
        private SkinsController skinsController;

        private void BuildCamera()
        {
            var cameraObject = Root("ARCamera");
            cameraObject.tag = "MainCamera";
            // The camera stands 0.8 up and 0.9 back from the origin. It looks down at the origin
            // with world up as its up axis.
            cameraObject.transform.position = new Vector3(0f, 0.8f, -0.9f);
            cameraObject.transform.LookAt(Vector3.zero, new Vector3(0f, 1f, 0f));
            cameraObject.AddComponent<Camera>();
            Child(cameraObject, "BackgroundPlane").AddComponent<BackgroundPlaneBehaviour>();
            cameraObject.AddComponent<ARCameraBehaviour>();
        }

        private void BuildManagers()
        {
            managers = Root("GameManagers");
            var sounds = new List<SoundData>();
            // Every SoundType gets its own entry with a 0.3 clip named after the type. That way
            // SoundManager has a sound for each value of the enum.
            foreach (SoundType type in Enum.GetValues(typeof(SoundType)))
            {
                var clip = new AudioClip(type.ToString(), 0.3f);
                sounds.Add(new SoundData { type = type, sound = new Sound { clip = clip } });
            }
            Add<SoundManager>(managers, "sounds", sounds);

            // The reveal mark is a prefab that gets its art before ChessPiecesRevealController
            // takes it, along with a half-second reveal.
            var revealMark = EngineHost.CreatePrefab("RevealMark");
            Art(revealMark);
            Add<ChessPiecesRevealController>(managers, "revealDuration", 0.5f, "revealMark", revealMark);

            skinsController = managers.AddComponent<SkinsController>();
            managers.AddComponent<StrategiesController>();
            managers.AddComponent<GameModesController>();
            managers.AddComponent<HistoryManager>();
            managers.AddComponent<ClockController>();
            managers.AddComponent<ShopManager>();
            managers.AddComponent<DateManager>();
            managers.AddComponent<NetworkStatus>();
            managers.AddComponent<NetworkController>();
            lobbyController = managers.AddComponent<LobbyController>();
            sessionsManager = managers.AddComponent<SessionsManager>();
            managers.AddComponent<ModeTimeCounterAnalytics>();
            managers.AddComponent<MoveHighlighter>();
            // Highlighted cubes rise 0.02 along y over 0.3 and sink back over 0.3.
            cubesHighlighter = Add<CubesHighlighter>(managers,
                "defaultUpDuration", 0.3f, "defaultDownDuration", 0.3f, "defaultOffset", new Vector3(0f, 0.02f, 0f));
        }

        /// <summary>
        /// The focus helper watches the markers, so it comes once they are built.
        /// </summary>
        private void BuildFocus()
        {
            var cameraObject = Root("ARCamera");
            Add<FocusHelper>(cameraObject, "markersParent", markersParent, "manualFocusDelay", 1f, "autoFocusDelay", 1f, "minFocusDiff", 0.05f);
        }

        /// <summary>
        /// "NetworkLogic" (the card's RPCs and the game's network calls) and "PhoneSync" (the phone's
        /// place and voice).
        /// </summary>
        private void BuildPrefabs()
        {
            var networkLogic = EngineHost.CreatePrefab("NetworkLogic");
            // Because NetworkPlayerCardLogic is in the view's ObservedComponents, its state goes
            // through this PhotonView.
            var networkView = networkLogic.AddComponent<PhotonView>();
            networkLogic.AddComponent<NetworkCalls>();
            networkView.ObservedComponents.Add(networkLogic.AddComponent<NetworkPlayerCardLogic>());
            // The registered name is the one PhotonNetwork instantiates by, so it has to match the
            // prefab's name.
            EngineHost.RegisterPrefab("NetworkLogic", networkLogic);

            var phoneSync = EngineHost.CreatePrefab("PhoneSync");
            phoneSync.AddComponent<PhotonView>();
            phoneSync.AddComponent<PhotonVoiceRecorder>();
            phoneSync.AddComponent<PhoneNetworkSync>();
            // BuildColliders loads this prefab by the same name and adds the remote phone collider
            // to it, so each partner's copy carries that collider.
            EngineHost.RegisterPrefab("PhoneSync", phoneSync);
        }
    }
}
