using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Host
{
    /// <summary>
    /// The chess clock: its panel with the type buttons, its settings panel, and the switch places
    /// at the board's sides.
    /// </summary>
    public partial class Scene
    {
        /// <summary>The switch places' layer (ClockPanel.SWITCH_BUTTON_MASK).</summary>
        private const int SWITCH_BUTTON_LAYER = 26;

        private GameObject clockSwitches;

        private CustomPanel BuildClockPanels()
        {
            var panel = Panel<ClockPanel>("ClockPanel", PanelType.Clock);
            var go = panel.gameObject;

            var types = Child(go, "ClockTypes");
            var typeButtonType = typeof(ClockPanel).GetNestedType("ClockTypeButton", System.Reflection.BindingFlags.NonPublic);
            var typeButtons = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(typeButtonType));
            void TypeButton(ClockController.ClockType type, int column, UnityEngine.Events.UnityAction onClick)
            {
                var button = Button3D<UIButton3D>(types, type + "TypeButton", column, 0, null, onClick).SetLabelText(type.ToString().ToUpper());
                object entry = Activator.CreateInstance(typeButtonType);
                Set(entry, "ClockType", type, "Button", button);
                typeButtons.Add(entry);
            }
            TypeButton(ClockController.ClockType.Standard, 0, panel.OnStandardTypeClick);
            TypeButton(ClockController.ClockType.Fischer, 1, panel.OnFischerTypeClick);
            TypeButton(ClockController.ClockType.Bronstein, 2, panel.OnBronsteinTypeClick);
            TypeButton(ClockController.ClockType.Delay, 3, panel.OnDelayTypeClick);
            var radioGroup = types.AddComponent<UIButton3DRadioGroup>();

            var settingsText = Child(go, "ClockCurrentSettings", GridPosition(0, 1));
            Label(settingsText, "ClockCurrentSettingsText");
            var currentSettings = settingsText.AddComponent<UITextFrame3D>();
            var pause = Button3D<UIButton3D>(go, "ClockPauseButton", 1, 1, null, panel.OnPauseClick).SetLabelText("PAUSE");
            var reset = Button3D<UIButton3D>(go, "ClockResetButton", 2, 1, null, panel.OnResetClick).SetLabelText("RESET");
            var activate = Button3D<UIButton3D>(go, "ClockActivateButton", 3, 1, null, panel.OnActiveDeactiveButtonClick).SetLabelText("ACTIVATE");
            Button3D<UIButton3D>(go, "ClockSettingsButton", 0, 2, null, panel.OnChangeSettingsClick).SetLabelText("SETTINGS");
            Button3D<UIButton3D>(go, "ClockBackButton", 3, 2, StringKey.BACK, panel.ClosePanel);

            var places = new List<ClockButtonSwitchPlace>
            {
                SwitchPlace(BoardSide.Bottom, new Vector3(0f, 0f, -30f)),
                SwitchPlace(BoardSide.Top, new Vector3(0f, 0f, 30f)),
                SwitchPlace(BoardSide.Left, new Vector3(-30f, 0f, 0f)),
                SwitchPlace(BoardSide.Right, new Vector3(30f, 0f, 0f))
            };

            Set(panel, "currentSettings", currentSettings, "pauseButton", pause, "activateDeactivateButton", activate,
                "resetButton", reset, "buttonRadioGroup", radioGroup, "clockTypeButtons", typeButtons, "switchButtonPlaces", places);

            BuildClockSettingsPanel();
            return panel;
        }

        /// <summary>
        /// A place at a side of the board where a clock button rises: the button is a cube the
        /// card presses down, with the side's time on it.
        /// </summary>
        private ClockButtonSwitchPlace SwitchPlace(BoardSide side, Vector3 localPosition)
        {
            if (clockSwitches == null)
            {
                clockSwitches = Child(arHolder, "ClockSwitches");
                clockSwitches.transform.localScale = ONE * HOLDER_SCALE;
            }
            var place = Child(clockSwitches, "SwitchPlace" + side, localPosition);
            var buttonObject = Child(place, "SwitchButton" + side);
            buttonObject.layer = SWITCH_BUTTON_LAYER;
            Art(Child(buttonObject, "SwitchButtonMesh" + side), new Vector3(5f, 2f, 5f));
            Label(buttonObject, "SwitchButtonClock" + side);
            Box(buttonObject, new Vector3(5f, 2f, 5f), true, new Vector3(0f, 1f, 0f));
            var button = buttonObject.AddComponent<ButtonCube3D>();
            var clock = buttonObject.AddComponent<ButtonChessClock>();
            controls[place.name] = buttonObject;
            return Add<ClockButtonSwitchPlace>(place, "side", side, "button", button, "clock", clock);
        }

        private void BuildClockSettingsPanel()
        {
            var panel = Panel<ClockSettingsPanel>("ClockSettingsPanel", PanelType.ClockSettings);
            var go = panel.gameObject;
            var common = Child(go, "CommonClockSettings");
            var separate = Child(go, "SeparateClockSettings");
            var separateToggle = Toggle3D(go, "SeparateSettingsToggle", 0, 2, null, panel.ToggleSettingsMode);
            var incrementToggle = Toggle3D(go, "IncrementBeforeMoveToggle", 1, 2, null, panel.ToggleIncrementMode);
            Button3D<UIButton3D>(go, "ClockSettingsBackButton", 3, 2, StringKey.BACK, () => GlobalCalls.Instance.CallRotateToPanel(PanelType.Clock));
            Set(panel, "clicksInRowForStepIncreasing", 3, "differentSettingsToggle", separateToggle,
                "commonClockSettings", common, "separateClockSettings", separate,
                "addIncrementBeforeMoveToggle", incrementToggle.gameObject,
                "incrementFields", new GameObject[0], "separateControllers", new GameObject[0]);
        }
    }
}
