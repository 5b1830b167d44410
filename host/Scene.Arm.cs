using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The robotic ad arms in the settings box (this phone's on the camera's side, the partner's
    /// across), the segment they spawn as they stretch, the ad screen with its countdown, and the
    /// black screen and overlay the phone shows around the ad.
    /// </summary>
    public partial class Scene
    {
        /// <summary>The arm's segments stand this far apart, and its screen one more beyond.</summary>
        private const float ARM_SEGMENT = 0.08f;

        private static readonly Vector3 SEGMENT_SIZE = new Vector3(0.02f, 0.02f, ARM_SEGMENT);

        private void BuildArm()
        {
            BuildSettingsBoxClosing();

            var segment = EngineHost.CreatePrefab("ArmSegment");
            Art(segment, SEGMENT_SIZE);
            segment.AddComponent<FollowArmTarget>();

            var blackScreen = ScreenImage("AdBlackScreen");
            var overlay = ScreenImage("AdOverlay");
            var partnerCamera = Child(arHolder, "PartnerCameraTarget", new Vector3(0f, 0.8f, 0.9f));
            partnerCamera.transform.LookAt(arHolder.transform.position, Vector3.up);

            var playerArm = ArmSide("PlayerArm", -0.12f, segment, partnerCamera.transform, blackScreen, overlay);
            var partnerArm = ArmSide("PartnerArm", 0.12f, segment, partnerCamera.transform, blackScreen, overlay);
            Set(playerArm, "isPlayer", true, "otherHand", partnerArm, "otherScreen", Get<GameObject>(partnerArm, "screenObject").transform);
            Set(partnerArm, "otherHand", playerArm, "otherScreen", Get<GameObject>(playerArm, "screenObject").transform);

            BuildSkinnableSettings();
            BuildSkinnableGrabbers();
        }

        /// <summary>
        /// The box opens under the arm (OpenPanelLeft/Right) and closes once the arm is back in it.
        /// The game marks it closed from the opening's first-frame event (OpenAnimationStarted) seen
        /// at a speed other than 1, as when the opening plays backwards; a placeholder state fires
        /// no event backwards, so the closing runs forward at another speed with that event at its
        /// end.
        /// </summary>
        private void BuildSettingsBoxClosing()
        {
            var controller = (PlaceholderAnimatorController)rotatorObject.GetComponent<Animator>().runtimeAnimatorController;
            controller.AddState("Shut", 0.1f, true);
            controller.DefaultState = "Shut";
            controller.AddState("Closed", 0.5f).Speed = 2f;
            controller.AddEvent("Closed", 0.5f, "OpenAnimationStarted");
        }

        /// <summary>
        /// One arm: folded in the box at its side, two segments and the screen at their end; it
        /// wakes up (ArmWakeUp), stretches its screen to the camera and comes back.
        /// </summary>
        private RoboticArmController ArmSide(string name, float side, GameObject segment, Transform cameraTarget, GameObject blackScreen, GameObject overlay)
        {
            var holder = Child(settingsBox, name, new Vector3(0f, 0f, side));
            var arm = Child(holder, name + "Body");
            var animator = arm.AddComponent<Animator>();
            var controller = Controller("Arm", "Folded");
            controller.AddState("ArmWakeUp", 1f);
            animator.runtimeAnimatorController = controller;

            var spawnPoint = Child(arm, "SpawnPoint");
            var parts = new List<FollowArmTarget>();
            for (int i = 1; i <= 2; i++)
            {
                var part = Child(arm, name + "Segment" + i, new Vector3(0f, ARM_SEGMENT * i, 0f));
                Art(part, SEGMENT_SIZE);
                parts.Add(part.AddComponent<FollowArmTarget>());
            }
            var screen = Child(arm, name + "Screen", new Vector3(0f, ARM_SEGMENT * 3, 0f));
            var screenRenderer = Art(screen, new Vector3(0.16f, 0.1f, 0.01f));
            screenRenderer.materials = new[] { new Material("Arm"), new Material("Screen"), new Material("ScreenFrame") };
            for (int i = 0; i < parts.Count; i++)
                Set(parts[i], "target", i + 1 < parts.Count ? parts[i + 1].transform : screen.transform, "distance", ARM_SEGMENT);
            Add<ScreenToCameraMovement>(screen, "overlayImage", overlay);

            var hand = Add<RoboticArmController>(holder, "armPrefab", segment, "spawnPoint", spawnPoint.transform,
                "screenObject", screen, "startParts", parts, "startAnimator", animator, "cameraTarget", cameraTarget,
                "UIBlackScreen", blackScreen, "UIoverlay", overlay);
            var defaultCanvas = CountdownCanvas(screen, name + "Countdown", hand, false);
            var holographicCanvas = CountdownCanvas(screen, name + "HoloCountdown", hand, true);
            holographicCanvas.SetActive(false);

            var arms = new Shader { name = "Arm" };
            var holographicArms = new Shader { name = "ArmHolographic" };
            skinnables.Add(holder);
            Add<SkinnableArm>(holder, "screen", screenRenderer,
                "defaultArmMaterial", new Material("Arm") { shader = arms },
                "holographicArmMaterial", new Material("ArmHolographic") { shader = holographicArms },
                "defaultScreenMaterials", new[] { new Material("Screen") { shader = arms }, new Material("ScreenFrame") { shader = arms } },
                "holographicScreenMaterials", new[] { new Material("ScreenHolographic") { shader = holographicArms }, new Material("ScreenFrameHolographic") { shader = holographicArms } },
                "defaultCanvas", new[] { defaultCanvas }, "holographicCanvas", new[] { holographicCanvas });
            return hand;
        }

        /// <summary>
        /// The screen's countdown: three draining bars, their background and the seconds left; the
        /// holographic one replays its text animation each second instead.
        /// </summary>
        private static GameObject CountdownCanvas(GameObject screen, string name, RoboticArmController hand, bool holographic)
        {
            var canvas = Child(screen, name);
            var bars = new List<Image>();
            for (int i = 1; i <= 3; i++)
                bars.Add(Child(canvas, name + "Bar" + i).AddComponent<Image>());
            var background = Child(canvas, name + "Background").AddComponent<Image>();
            var seconds = ScreenText(canvas, name + "Seconds");
            if (holographic)
            {
                var controller = Controller("ScreenHolo", "Idle");
                controller.AddState("ScreenHoloText", 1f, false, "Idle");
                canvas.AddComponent<Animator>().runtimeAnimatorController = controller;
            }
            Add<ScreenCountdown>(canvas, "images", bars, "backgrounds", new[] { background }, "texts", new[] { seconds }, "handController", hand);
            return canvas;
        }

        /// <summary>
        /// A full-screen image over the camera, hidden until the ad needs it.
        /// </summary>
        private GameObject ScreenImage(string name)
        {
            var go = Child(canvas, name);
            go.AddComponent<Image>();
            go.SetActive(false);
            return go;
        }
    }
}
