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

        /// <summary>The switch places' units, a centimetre.</summary>
        private const float SWITCH_SCALE = 0.01f;

        /// <summary>
        /// The switch button cube's height. ButtonCube3D measures the card's depth from its own
        /// sinking position, so the button goes down half as far as the card; a card that comes
        /// down from the raised top to the cube's foot sinks it past the click (3.8).
        /// </summary>
        private const float SWITCH_HEIGHT = 8f;

        private const float SWITCH_WIDTH = 10f;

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
            var settingsButton = Button3D<UIButton3D>(go, "ClockSettingsButton", 0, 2, null, panel.OnChangeSettingsClick).SetLabelText("SETTINGS");
            Button3D<UIButton3D>(go, "ClockBackButton", 3, 2, StringKey.BACK, panel.ClosePanel);

            var places = new List<ClockButtonSwitchPlace>
            {
                SwitchPlace(BoardSide.Bottom, new Vector3(0f, 0f, -90f)),
                SwitchPlace(BoardSide.Top, new Vector3(0f, 0f, 90f)),
                SwitchPlace(BoardSide.Left, new Vector3(-90f, 0f, 0f)),
                SwitchPlace(BoardSide.Right, new Vector3(90f, 0f, 0f))
            };

            Set(panel, "currentSettings", currentSettings, "pauseButton", pause, "activateDeactivateButton", activate,
                "resetButton", reset, "buttonRadioGroup", radioGroup, "clockTypeButtons", typeButtons, "switchButtonPlaces", places);

            settingsButton.OnClick.AddListener(BuildClockSettingsPanel(panel).OpenPanel);
            return panel;
        }

        /// <summary>
        /// A place at a side of the board where a clock button rises: the button is a cube the
        /// card presses down, with the side's time on it. ButtonCube3D rises to local y 1 and goes
        /// back to where it was at Awake: there the cube rests sunk, its top level with the place.
        /// </summary>
        private ClockButtonSwitchPlace SwitchPlace(BoardSide side, Vector3 localPosition)
        {
            if (clockSwitches == null)
            {
                clockSwitches = Child(arHolder, "ClockSwitches");
                clockSwitches.transform.localScale = ONE * SWITCH_SCALE;
            }
            var place = Child(clockSwitches, "SwitchPlace" + side, localPosition);
            var buttonObject = Child(place, "SwitchButton" + side, new Vector3(0f, -SWITCH_HEIGHT, 0f));
            buttonObject.layer = SWITCH_BUTTON_LAYER;
            var size = new Vector3(SWITCH_WIDTH, SWITCH_HEIGHT, SWITCH_WIDTH);
            Art(Child(buttonObject, "SwitchButtonMesh" + side), size);
            Label(buttonObject, "SwitchButtonClock" + side).transform.localPosition = new Vector3(0f, size.y, 0f);
            Box(buttonObject, size, true, new Vector3(0f, size.y / 2f, 0f));
            var button = buttonObject.AddComponent<ButtonCube3D>();
            var clock = buttonObject.AddComponent<ButtonChessClock>();
            controls[place.name] = buttonObject;
            return Add<ClockButtonSwitchPlace>(place, "side", side, "button", button, "clock", clock);
        }

        /// <summary>
        /// The clock's settings: step buttons for both sides (common) or each side (separate), the
        /// common/separate and Fischer before/after switches, and fields typed with a keypad.
        /// </summary>
        private ClockSettingsPanel BuildClockSettingsPanel(ClockPanel clockPanel)
        {
            var panel = Panel<ClockSettingsPanel>("ClockSettingsPanel", PanelType.ClockSettings);
            var go = panel.gameObject;
            var incrementFields = new List<GameObject>();
            var separateControllers = new List<GameObject>();

            var common = Child(go, "CommonClockSettings");
            StepControls(common, ClockSettingsButton.ClockButtonType.Common, 0, incrementFields);
            var separate = Child(go, "SeparateClockSettings");
            separateControllers.Add(StepControls(separate, ClockSettingsButton.ClockButtonType.Black, 0, incrementFields));
            separateControllers.Add(StepControls(separate, ClockSettingsButton.ClockButtonType.White, 4, incrementFields));
            incrementFields.Add(ClockFields(common));

            var separateToggle = Toggle3D(go, "SeparateSettingsToggle", 0, 3, null, panel.ToggleSettingsMode);
            var incrementToggle = Toggle3D(go, "IncrementBeforeMoveToggle", 2, 3, null, panel.ToggleIncrementMode, true);
            separateToggle.SetLabel("SEPARATE");
            incrementToggle.SetLabel("BEFORE MOVE");
            Button3D<UIButton3D>(go, "ClockSettingsBackButton", 3, 3, StringKey.BACK, clockPanel.OpenPanel);
            Set(panel, "clicksInRowForStepIncreasing", 3, "differentSettingsToggle", separateToggle,
                "commonClockSettings", common, "separateClockSettings", separate,
                "addIncrementBeforeMoveToggle", incrementToggle.gameObject,
                "incrementFields", incrementFields.ToArray(), "separateControllers", separateControllers.ToArray());
            return panel;
        }

        /// <summary>
        /// One side's (or both sides') step buttons from a column on: a row each for hours:minutes,
        /// seconds and the increment, a down button, the value and an up button. The increment row
        /// is an increment field, shown for the types that have one; the other rows are returned.
        /// </summary>
        private GameObject StepControls(GameObject parent, ClockSettingsButton.ClockButtonType side, int column, List<GameObject> incrementFields)
        {
            var controls = Child(parent, side + "TimeControls");
            var increment = Child(parent, side + "IncrementControls");
            incrementFields.Add(increment);
            StepRow(controls, side, ClockSettingsButton.TimeType.Minutes, column, 0);
            StepRow(controls, side, ClockSettingsButton.TimeType.Seconds, column, 1);
            StepRow(increment, side, ClockSettingsButton.TimeType.Increment, column, 2);
            return controls;
        }

        /// <summary>
        /// The value's frame between its down and up buttons. ClockSettingsButton writes the
        /// increment into its frame tagged Seconds.
        /// </summary>
        private void StepRow(GameObject parent, ClockSettingsButton.ClockButtonType side, ClockSettingsButton.TimeType part, int column, int row)
        {
            var frameObject = Label(parent, side + part.ToString() + "Text").gameObject;
            frameObject.transform.localPosition = GridPosition(column + 1, row);
            var frame = frameObject.AddComponent<UITextFrame3D>();
            var frameTag = part == ClockSettingsButton.TimeType.Minutes ? ClockSettingsButton.TimeType.Minutes : ClockSettingsButton.TimeType.Seconds;
            var frames = new List<ClockSettingsButton.ClockTextFrame> { new ClockSettingsButton.ClockTextFrame { timeType = frameTag, textFrames3D = frame } };
            foreach (var action in new[] { ClockSettingsButton.ActionType.Decrement, ClockSettingsButton.ActionType.Increment })
            {
                bool up = action == ClockSettingsButton.ActionType.Increment;
                var button = Button3D<UIButton3D>(parent, side + part.ToString() + (up ? "Up" : "Down") + "Button", column + (up ? 2 : 0), row, null);
                button.SetLabelText(up ? "+" : "-");
                Add<ClockSettingsButton>(button.gameObject, "clockButtonType", side, "clockButtonTimeType", part,
                    "actionType", action, "associatedFrames3D", frames);
            }
        }

        /// <summary>
        /// Fields for both sides' hours, minutes, seconds and increment: pressing one selects it,
        /// the keypad's digits, backspace and clear then edit it. Returns the increment field.
        /// </summary>
        private GameObject ClockFields(GameObject parent)
        {
            var fields = Child(parent, "ClockFields");
            var selectedMaterial = new Material("ClockFieldSelected");
            var deselectedMaterial = new Material("ClockFieldDeselected");
            var all = new List<EditableClockField>();
            EditableClockField selected = null;
            GameObject incrementField = null;
            foreach (EditableClockField.ClockFieldTimeType part in Enum.GetValues(typeof(EditableClockField.ClockFieldTimeType)))
            {
                EditableClockField field = null;
                var button = Button3D<UIButton3D>(fields, "Common" + part + "Field", (int)part, 4, null, () =>
                {
                    foreach (EditableClockField other in all)
                        other.Deselect();
                    selected = field;
                    field.Select();
                });
                button.gameObject.AddComponent<UITextFrame3D>();
                field = Add<EditableClockField>(button.gameObject, "clockFieldType", EditableClockField.ClockFieldType.Common,
                    "clockFieldTimeType", part, "backgroundRenderer", button.GetComponentInChildren<MeshRenderer>(true),
                    "backgroundSelectedMaterial", selectedMaterial, "backgroundDeselectedMaterial", deselectedMaterial);
                all.Add(field);
                if (part == EditableClockField.ClockFieldTimeType.Increment)
                    incrementField = button.gameObject;
            }
            for (int digit = 0; digit <= 9; digit++)
            {
                int value = digit;
                int place = digit == 0 ? 9 : digit - 1;
                Button3D<UIButton3D>(fields, "ClockDigit" + digit, place % 4, 5 + place / 4, null, () => selected?.EnterDigit(value))
                    .SetLabelText(digit.ToString());
            }
            Button3D<UIButton3D>(fields, "ClockBackspaceButton", 2, 7, null, () => selected?.Backspace()).SetLabelText("<");
            Button3D<UIButton3D>(fields, "ClockClearButton", 3, 7, null, () => selected?.Clear()).SetLabelText("C");
            return incrementField;
        }
    }
}
