// Stand-in for the Unity player loop, facing the host: it runs frames at a fixed step, sends the application messages, registers prefabs and puts input in.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>();

        // The fixed length of a frame in game seconds (also the fixed physics step).
        public static float FrameTime => (float)EngineCore.Step;

        // Raised at the start of every frame, before any script message.
        public static event Action FrameStarted;

        // Set when the game called Application.Quit.
        public static bool QuitRequested { get; internal set; }

        // Every live GameObject in the scene (prefabs registered as assets are not in it).
        public static IEnumerable<GameObject> AllObjects
        {
            get
            {
                foreach (GameObject go in EngineCore.s_Objects.ToArray())
                {
                    if (!go.m_Destroyed && !IsAsset(go))
                    {
                        yield return go;
                    }
                }
            }
        }

        // Runs one frame: Start for new scripts, FixedUpdate and physics messages, Update, coroutines, animators, LateUpdate, end-of-frame coroutines, pending Destroys.
        public static void Frame()
        {
            EngineCore.Frame();
        }

        // Runs frames until that much game time has passed.
        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / EngineCore.Step - 1e-6);
            for (int i = 0; i < frames; i++)
            {
                EngineCore.Frame();
            }
        }

        // A GameObject that is an asset (a prefab): out of the scene, never active, no messages; Instantiate makes live copies.
        public static GameObject CreatePrefab(string name)
        {
            GameObject prefab = new GameObject(name);
            prefab.m_IsAsset = true;
            return prefab;
        }

        // Makes the object an asset (see CreatePrefab) and lets Resources.Load and Photon find it by name.
        public static void RegisterPrefab(string name, GameObject prefab)
        {
            prefab.m_IsAsset = true;
            s_Registered[name] = prefab;
        }

        // Lets Resources.Load find any other object (a material, a controller, ...) by name.
        public static void RegisterResource(string name, Object resource)
        {
            s_Registered[name] = resource;
        }

        public static void SendApplicationPause(bool paused)
        {
            EngineCore.SendToAll("OnApplicationPause", paused);
        }

        public static void SendApplicationFocus(bool focused)
        {
            EngineCore.SendToAll("OnApplicationFocus", focused);
        }

        public static void SendApplicationQuit()
        {
            EngineCore.SendToAll("OnApplicationQuit");
        }

        // The key counts as pressed (GetKeyDown) during the next frame.
        public static void PressKey(KeyCode key)
        {
            Input.PressKey(key);
        }

        // A touch that begins in the next frame and ends in the frame after.
        public static void Touch()
        {
            Input.AddTouch();
        }

        public static void SetAcceleration(Vector3 acceleration)
        {
            Input.acceleration = acceleration;
        }

        // Destroys every object and clears time, input, registrations and cached settings (data path, seed, PlayerPrefs).
        public static void Reset()
        {
            EngineCore.Reset();
            s_Registered.Clear();
            Input.Clear();
            Random.Reseed();
            PlayerPrefs.Unload();
            Application.ResetSettings();
            QuitRequested = false;
        }

        internal static void RaiseFrameStarted()
        {
            FrameStarted?.Invoke();
        }

        private static bool IsAsset(GameObject go)
        {
            return go.transform.root.m_GameObject.m_IsAsset;
        }
    }
}
