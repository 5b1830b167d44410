/*
 * Builds the settings box and wires its controls, and lets tests press those controls with the
 * local card. BuildSettingsBox places the box, carried either by the board's tracking handler or
 * by a marker of its own. It then sets up the rotator with its animator and per-theme offsets,
 * creates the panels, and fills the settings and game-modes panels through Button3D and Toggle3D.
 * Those helpers lay controls on a grid and record each one by name in the controls dictionary.
 * Press and Flip later look a control up there and move the card with MoveCard so that its contact
 * part, found by ContactOffset, meets the control.
 */
using System;
using System.Collections.Generic;

using TMPro;

using UnityEngine;
using UnityEngine.Events;

namespace Host
{
    /// <summary>
    /// The settings box beside the board: its marker (none with GAME_SETTINGS_MARKER=attached: the
    /// box rides the board marker), the rotator that turns panels to the top, the Settings and
    /// GameModes panels with their buttons and switches, and the card's presses.
    /// </summary>
    public partial class Scene
    {
        /// <summary>The settings buttons' layer (PlayerCardVibrations, SettingsController).</summary>
        private const int SETTINGS_BUTTON_LAYER = 16;

        /// <summary>
        /// Shared by the buttons' art and colliders, the switches' art, and the blank meshes the
        /// skins step makes for every element.
        /// </summary>
        private static readonly Vector3 BUTTON_SIZE = new Vector3(0.08f, 0.03f, 0.06f);
        /// <summary>
        /// A switch's collider is as wide and deep as a button's but 0.1 tall, so it reaches from
        /// the switch's origin to 0.1 above it, which Flip's paths go under or over.
        /// </summary>
        private static readonly Vector3 TOGGLE_SIZE = new Vector3(0.08f, 0.1f, 0.06f);

        /// <summary>
        /// Kept for the skins step, which walks every button, switch and text under it.
        /// </summary>
        private GameObject settingsBox;
        /// <summary>
        /// Holds the panels, the underbox and the SettingsPanelRotator that the skins step reads
        /// the underbox from.
        /// </summary>
        private GameObject rotatorObject;
        /// <summary>
        /// Every button and switch by object name, filled by Button3D and Toggle3D; a repeated name
        /// replaces the earlier entry. Control, and so Press and Flip, read it, as does the shop
        /// panel's lookup of ShopButton.
        /// </summary>
        private readonly Dictionary<string, GameObject> controls = new Dictionary<string, GameObject>();

        private void BuildSettingsBox()
        {
            settingsBox = Root("SettingsBox");
            // Only the exact value attached lets the board's handler carry the box; any other
            // value, or none, gives the box a marker of its own.
            if (Environment.GetEnvironmentVariable("GAME_SETTINGS_MARKER") == "attached")
                Add<AttachedSettingsTrackingHandler>(boardRoot, "ARHolder", settingsBox.transform);
            else
            {
                SeparatedSettingsTrackingHandler handler;
                var marker = Marker("settings", "SettingsTarget", out handler).transform;
                // The separate marker sits 1.19 along x from the origin, and the box starts far
                // off at 250 on each axis before the handler is given it as its ARHolder.
                marker.position = new Vector3(1.19f, 0f, 0f);
                settingsBox.transform.position = new Vector3(250f, 250f, 250f);
                Set(handler, "ARHolder", settingsBox.transform);
            }

            rotatorObject = Child(settingsBox, "Rotator");
            var animator = rotatorObject.AddComponent<Animator>();
            // The box starts Closed; each panel-opening bool has a transition into the state of
            // its name when true and one back to Closed when false.
            var controller = Controller("SettingsBox", "Closed");
            controller.AddState("RotateToTop", 1f);
            controller.AddState("OpenPanelLeft", 0.5f, true);
            controller.AddState("OpenPanelRight", 0.5f, true);
            controller.AddBool("OpenPanelLeft", true, "OpenPanelLeft");
            controller.AddBool("OpenPanelRight", true, "OpenPanelRight");
            controller.AddBool("OpenPanelLeft", false, "Closed", "OpenPanelLeft");
            controller.AddBool("OpenPanelRight", false, "Closed", "OpenPanelRight");
            animator.runtimeAnimatorController = controller;

            var underbox = Child(rotatorObject, "Underbox");
            Art(Child(underbox, "UnderboxLeft"));
            Art(Child(underbox, "UnderboxRight"));
            // The underbox halves and the underbox image start hidden and are handed to
            // SettingsPanelRotator.
            underbox.SetActive(false);
            // Top sits 0.1 above the rotator, the same place Panel gives every panel; Bottom sits
            // 0.1 below, turned 180 degrees about z so its up points down.
            var top = Child(rotatorObject, "Top", new Vector3(0f, 0.1f, 0f));
            var bottom = Child(rotatorObject, "Bottom", new Vector3(0f, -0.1f, 0f));
            bottom.transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
            var image = Child(rotatorObject, "UnderboxImage");
            Art(image);
            image.SetActive(false);
            // Each of the three themes gets its own offset; only holographic and medieval get a
            // top position of their own.
            Add<SettingsPanelRotator>(rotatorObject,
                "underbox", underbox, "topTransform", top.transform, "bottomTransform", bottom.transform,
                "underBoxImage", image, "underBoxImageDepthMask", Child(rotatorObject, "UnderboxImageDepthMask"),
                "holographicMasks", Child(rotatorObject, "HolographicMasks"),
                "classicOffset", new Vector3(0f, 0.05f, 0f), "holographicOffset", new Vector3(0f, 0.06f, 0f),
                "medievalOffset", new Vector3(0f, 0.07f, 0f),
                "holographicTopPosition", new Vector3(0f, 0.11f, 0f), "medievalTopPosition", new Vector3(0f, 0.12f, 0f));

            // The panels exist before BuildSettingsPanel runs, because it wires their OpenPanel
            // methods to its buttons.
            var settingsPanel = Panel<SettingsPanel>("SettingsPanel", PanelType.Settings);
            var gameModesPanel = Panel<GameModesPanel>("GameModesPanel", PanelType.GameModes);
            var shopPanel = BuildShopPanel();
            var clockPanel = BuildClockPanels();
            var lobbyPanel = BuildLobbyPanel();

            BuildSettingsPanel(settingsPanel, gameModesPanel, shopPanel, clockPanel, lobbyPanel);
            BuildGameModesPanel(gameModesPanel);

            // SettingsController is added last, when every panel and control is already under the
            // box.
            settingsBox.AddComponent<SettingsController>();
        }

        private void BuildSettingsPanel(SettingsPanel panel, GameModesPanel gameModesPanel, CustomPanel shopPanel, CustomPanel clockPanel, CustomPanel lobbyPanel)
        {
            var go = panel.gameObject;
            // Row 0 holds undo, redo and reset; row 1 the hint switches for white and black, which
            // report to MoveHighlighter; row 2 the buttons that open the other panels and the
            // lobby connection.
            Button3D<UIButton3D>(go, "UndoButton", 0, 0, StringKey.UNDO, HistoryManager.Undo);
            Button3D<UIButton3D>(go, "RedoButton", 1, 0, StringKey.REDO, HistoryManager.Redo);
            Button3D<UIButton3D>(go, "ResetButton", 2, 0, StringKey.RESET, () => GlobalCalls.Instance.CallReset());
            Add<LocalizableText>(Label(go, "PlacementIndicatorsLabel").gameObject, "type", LocalizableTextType.TextMesh, "key", StringKey.PLACEMENT_INDICATORS);
            var highlighter = managers.GetComponent<MoveHighlighter>();
            Toggle3D(go, "WhiteHintsToggle", 0, 1, StringKey.WHITE, highlighter.OnToggleWhite);
            Toggle3D(go, "BlackHintsToggle", 1, 1, StringKey.BLACK, highlighter.OnToggleBlack);
            Button3D<UIButton3D>(go, "ModesButton", 0, 2, StringKey.MODES, gameModesPanel.OpenPanel);
            Button3D<UIButton3D>(go, "ShopButton", 1, 2, StringKey.SHOP, shopPanel.OpenPanel);
            // With no StringKey the clock button gets no LocalizableText, so its label keeps the
            // fixed CLOCK text set below; the panel is given the button itself.
            var clockButton = Button3D<UIButton3D>(go, "ClockButton", 2, 2, null, clockPanel.OpenPanel);
            clockButton.GetComponentInChildren<TextMeshPro>(true).text = "CLOCK";
            Set(panel, "clockButton", clockButton);
            Button3D<UIConnectButton3D>(go, "ConnectButton", 3, 2, StringKey.LOBBY, lobbyController.OnConnectButtonClick);
        }

        private void BuildGameModesPanel(GameModesPanel panel)
        {
            var go = panel.gameObject;
            var modes = managers.GetComponent<GameModesController>();
            Add<LocalizableText>(Label(go, "RestartClassicLabel").gameObject, "type", LocalizableTextType.TextMesh, "key", StringKey.RESTART_CLASSIC);
            Button3D<UIButton3D>(go, "ClassicButton", 0, 0, StringKey.CLASSIC, modes.OnSetClassicModeClick);
            Button3D<UIButton3D>(go, "PawnsButton", 1, 0, StringKey.PAWNS, modes.OnSetPawnsModeClick);
            Button3D<UIButton3D>(go, "HPButton", 2, 0, null, modes.OnSetHPModeClick).GetComponentInChildren<TextMeshPro>(true).text = "HP";
            // The zero-gravity switch is handed to skinsController as the only entry of
            // magicDisabledToggles.
            var zeroGravity = Toggle3D(go, "ZeroGravityToggle", 0, 1, StringKey.ZERO_G, modes.OnToggleZeroGravityFeature);
            Set(skinsController, "magicDisabledToggles", new[] { zeroGravity });
            Button3D<UIButton3D>(go, "ModesBackButton", 0, 2, StringKey.BACK, panel.ClosePanel);
        }

        #region Building helpers

        /// <summary>
        /// A panel under the rotator, at its top place.
        /// </summary>
        private T Panel<T>(string name, PanelType type) where T : CustomPanel
        {
            // Every panel takes the same place, 0.1 above the rotator, where Top is.
            var go = Child(rotatorObject, name, new Vector3(0f, 0.1f, 0f));
            return Add<T>(go, "type", type);
        }

        /// <summary>
        /// A 3D button on a panel's grid (column, row), its mesh first, its label under the mesh.
        /// </summary>
        private T Button3D<T>(GameObject parent, string name, int column, int row, StringKey? key, params UnityAction[] onClick) where T : UIButton3D
        {
            // Layer 16 marks the control for PlayerCardVibrations and SettingsController. The mesh
            // child carries the art and the label sits under the mesh, so the skins step finds the
            // mesh as the button's first MeshRenderer and the label as button text.
            var go = Child(parent, name, GridPosition(column, row));
            go.layer = SETTINGS_BUTTON_LAYER;
            var mesh = Child(go, name + "Mesh");
            Art(mesh, BUTTON_SIZE);
            var label = Label(mesh, name + "Label");
            // Without a key the label gets no LocalizableText, and callers set fixed text instead,
            // as with CLOCK, HP or MORE.
            if (key.HasValue)
                Add<LocalizableText>(label.gameObject, "type", LocalizableTextType.TextMesh, "key", key.Value);
            // The collider is raised by half its height so its bottom rests on the button's
            // origin: with BUTTON_SIZE.y of 0.03 it spans from 0 to 0.03 above.
            Box(go, BUTTON_SIZE, true, new Vector3(0f, BUTTON_SIZE.y / 2f, 0f));
            var button = Add<T>(go, "isInteractive", true, "tooltipMessage", string.Empty);
            // A fresh UnityEvent is made first, then one listener is added per action given, in
            // the order given.
            button.OnClick = new UnityEvent();
            foreach (UnityAction action in onClick)
                button.OnClick.AddListener(action);
            controls[name] = go;
            return button;
        }

        /// <summary>
        /// A 3D switch: flipped towards its up to turn on, back to turn off.
        /// </summary>
        private UIToggle3D Toggle3D(GameObject parent, string name, int column, int row, StringKey? key, UnityAction<bool> onToggle, bool toggleOnAwake = false, bool forbidSaving = false)
        {
            var go = Child(parent, name, GridPosition(column, row));
            go.layer = SETTINGS_BUTTON_LAYER;
            // Tumbler and base get three materials each in different orders: holo is second on the
            // tumbler but third on the base.
            var tumbler = Child(go, "tumbler_t");
            var toggleRenderer = Art(tumbler, BUTTON_SIZE);
            toggleRenderer.materials = new[] { new Material("tumbler"), new Material("tumblerHolo"), new Material("tumblerExtra") };
            var baseObject = Child(go, "tumbler_base");
            var baseRenderer = Art(baseObject, BUTTON_SIZE);
            baseRenderer.materials = new[] { new Material("base"), new Material("baseExtra"), new Material("baseHolo") };
            // Unlike a button's label, a switch's label sits on the switch itself rather than
            // under a mesh, so the skins step counts it as panel text.
            var label = Label(go, name + "Label");
            if (key.HasValue)
                Add<LocalizableText>(label.gameObject, "type", LocalizableTextType.TextMesh, "key", key.Value);
            Box(go, TOGGLE_SIZE, true, new Vector3(0f, TOGGLE_SIZE.y / 2f, 0f));
            var animator = go.AddComponent<Animator>();
            // Goes to On while IsOn is true and back to Off when it is false; ToggleController in
            // the skins step builds the same shape for each theme.
            var controller = Controller("Toggle", "Off");
            controller.AddState("On", 0.2f, true);
            controller.AddBool("IsOn", true, "On");
            controller.AddBool("IsOn", false, "Off");
            animator.runtimeAnimatorController = controller;
            var toggle = Add<UIToggle3D>(go, "isInteractive", true, "toggleOnAwake", toggleOnAwake, "forbidSaving", forbidSaving,
                "ToggleRenderer", toggleRenderer, "BaseRenderer", baseRenderer);
            toggle.OnToggle = new ToggleEvent();
            // A null onToggle leaves the event with no listener.
            if (onToggle != null)
                toggle.OnToggle.AddListener(onToggle);
            controls[name] = go;
            return toggle;
        }

        /// <summary>
        /// Columns run along x from -0.15 in steps of 0.1, and rows along z from 0.1 downward in
        /// steps of 0.1. For example, column 3, row 2 gives (0.15, 0, -0.1); row -1 gives z 0.2 and
        /// row 3 gives z -0.2, just outside rows 0 to 2.
        /// </summary>
        private static Vector3 GridPosition(int column, int row)
        {
            return new Vector3(-0.15f + column * 0.1f, 0f, 0.1f - row * 0.1f);
        }

        #endregion

        #region Commands

        /// <summary>
        /// The card comes down, with the part that touches (see ContactOffset) over the button,
        /// from high enough to pass over every switch, presses it and goes back up.
        /// </summary>
        public void Press(string name)
        {
            // Subtracting ContactOffset puts the card's contact part, not the card's origin, over
            // the control. The card first goes 0.2 above that point, higher than any switch's 0.1
            // box, then drops to 0.005 above it. It stays there while the host runs for 0.2, then
            // lifts back up.
            Vector3 place = Control(name).transform.position - ContactOffset();
            Vector3 top = place + Vector3.up * 0.2f;
            MoveCard(top);
            MoveCard(place + Vector3.up * 0.005f);
            EngineHost.Run(0.2f);
            MoveCard(top);
        }

        /// <summary>
        /// The card flips the switch: it goes down in front of the panel, comes in under the switch
        /// and pushes it up through it (on), or comes down onto it from above (off), then leaves
        /// upwards. Neither way touches the switches beside it.
        /// </summary>
        public void Flip(string name, bool on)
        {
            // The path follows the switch's own up and forward, so it holds however the box is
            // turned. For on, the card starts 0.6 in front, drops to 0.08 below the switch, slides
            // in under it and rises to 0.07 above, through the box from below. For off, it comes
            // down from 0.2 above to 0.02 above. Both end at the top point.
            var target = Control(name).transform;
            Vector3 place = target.position - ContactOffset();
            Vector3 top = place + target.up * 0.2f;
            if (on)
            {
                Vector3 front = place - target.forward * 0.6f;
                MoveCard(front + target.up * 0.2f);
                MoveCard(front - target.up * 0.08f);
                MoveCard(place - target.up * 0.08f);
                MoveCard(place + target.up * 0.07f);
            }
            else
            {
                MoveCard(top);
                MoveCard(place + target.up * 0.02f);
            }
            MoveCard(top);
        }

        /// <summary>
        /// Where, from the card, the part that meets a control first is brought down: the held
        /// piece when the card holds one, otherwise the grabber's collider, on the side HandSwitcher
        /// has put it for the hand that holds the card. Its underside goes as deep as the grabber's
        /// own would.
        /// </summary>
        private Vector3 ContactOffset()
        {
            // x and z are the contact's centre relative to the card's position, so that centre
            // lands over the control. y compares undersides: if a held piece's underside is 0.03
            // below the grabber's, y is -0.03 and the card is sent 0.03 higher. With no piece both
            // bounds are the grabber's, so y is 0.
            Bounds grabber = localCard.Components.GrabberCollider.bounds;
            ChessPiece held = localCard.Components.ChessJoint.CurrentPiece;
            Bounds contact = held != null ? held.Collider.bounds : grabber;
            Vector3 center = (contact.min + contact.max) / 2f - localCard.transform.position;
            return new Vector3(center.x, contact.min.y - grabber.min.y, center.z);
        }

        private GameObject Control(string name)
        {
            // A missing name, or an object that has been destroyed, throws ArgumentException, and
            // so does a control whose own object or any parent is inactive.
            if (!controls.TryGetValue(name, out GameObject control) || control == null)
                throw new ArgumentException("no button or switch " + name);
            if (!control.activeInHierarchy)
                throw new ArgumentException(name + " is not in view");
            return control;
        }

        #endregion
    }
}
