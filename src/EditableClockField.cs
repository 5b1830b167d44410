/*
 * A selectable two-digit field that types one part of a clock's setup (hours, minutes, seconds or
 * delay) for the black clock, the white clock or both. numbersEntered is recomputed from the value
 * after every edit. Select sets it to 0, so the next digit replaces the value rather than
 * appending. Every digit, backspace or clear redraws the text and writes the value straight back
 * to ClockController, using the same Common, Black and White routing as ClockSettingsButton, and
 * ClockSettingsChanged reloads it.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(UITextFrame3D))]
public class EditableClockField : MonoBehaviour
{
    [SerializeField] private ClockFieldType clockFieldType;
    [SerializeField] private ClockFieldTimeType clockFieldTimeType;

    [SerializeField] private Renderer backgroundRenderer;
    [SerializeField] private Material backgroundSelectedMaterial;
    [SerializeField] private Material backgroundDeselectedMaterial;

    private UITextFrame3D text;
    private int value;
    /// <summary>
    /// Counts the digits held, derived from value: 0 counts as none, 1 to 9 as one, and 10 and up
    /// as two. At two, EnterDigit changes nothing but still rewrites the settings.
    /// </summary>
    private int numbersEntered;

    public enum ClockFieldType
    {
        Common,
        Black,
        White
    }

    public enum ClockFieldTimeType
    {
        Hours,
        Minutes,
        Seconds,
        Increment
    }

    private void Awake()
    {
        text = GetComponent<UITextFrame3D>();
    }

    private void Start()
    {
        ClockController.Instance.ClockSettingsChanged += InitializeValues;
        InitializeValues();
    }

    public void Select()
    {
        backgroundRenderer.material = backgroundSelectedMaterial;
        numbersEntered = 0;
    }

    public void Deselect()
    {
        backgroundRenderer.material = backgroundDeselectedMaterial;
    }

    public void EnterDigit(int digit)
    {
        // A zero typed first leaves the count at 0, so the next digit replaces it: 0 then 7 gives
        // 07.
        if (numbersEntered == 0)
        {
            value = digit;
            numbersEntered = GetNumbersEnteredCount();
        }
        else if (numbersEntered == 1)
        {
            // A second digit shifts the first into the tens: 4 then 2 gives 42.
            value *= 10;
            value += digit;
            // The 59 cap covers every field type, hours and delay included: 7 then 5 gives 59.
            if (value > 59)
            {
                // handle both situations: when we have zero to the left, and when we have some digit
                value = 59;
            }
            numbersEntered = GetNumbersEnteredCount();
        }

        ValueUpdated();
    }

    public void Backspace()
    {
        // With two digits the last one is dropped (42 becomes 4). With none, nothing changes but
        // the settings are still rewritten.
        if (numbersEntered == 1)
        {
            value = 0;
            numbersEntered = GetNumbersEnteredCount();
        }
        else if (numbersEntered == 2)
        {
            value /= 10;
            numbersEntered = GetNumbersEnteredCount();
        }

        ValueUpdated();
    }

    public void Clear()
    {
        value = 0;
        numbersEntered = GetNumbersEnteredCount();
        ValueUpdated();
    }

    private void InitializeValues()
    {
        ClockController.ClockSettings clockSettings;
        if (clockFieldType == ClockFieldType.Common || clockFieldType == ClockFieldType.Black)
        {
            clockSettings = ClockController.Instance.BlackClockSettings;
        }
        else
        {
            clockSettings = ClockController.Instance.WhiteClockSettings;
        }

        if (clockFieldTimeType == ClockFieldTimeType.Hours)
        {
            // Hours come from TotalHours, so 25 hours loads as 25 rather than 1.
            value = (int)clockSettings.Time.TotalHours;
        }
        else if (clockFieldTimeType == ClockFieldTimeType.Minutes)
        { 
            value = clockSettings.Time.Minutes;
        }
        else if (clockFieldTimeType == ClockFieldTimeType.Seconds)
        {
            value = clockSettings.Time.Seconds;
        }
        else if (clockFieldTimeType == ClockFieldTimeType.Increment)
        {
            value = clockSettings.Delay;
        }

        // A loaded value of 10 or more counts as two digits, so typing does nothing until Select,
        // Backspace or Clear.
        numbersEntered = GetNumbersEnteredCount();
        UpdateText();
    }

    private int GetNumbersEnteredCount()
    {
        if (value == 0)
        {
            return 0;
        }

        if (value >= 10)
        {
            return 2;
        }

        return 1;
    }

    private void ValueUpdated()
    {
        UpdateText();
        UpdateSettings();
    }

    private void UpdateText()
    {
        text.Text = value.ToString("00");
    }

    private void UpdateSettings()
    {
        ClockController.ClockSettings clockSettings;
        if (clockFieldType == ClockFieldType.Common || clockFieldType == ClockFieldType.Black)
        {
            clockSettings = ClockController.Instance.BlackClockSettings;
        }
        else
        {
            clockSettings = ClockController.Instance.WhiteClockSettings;
        }

        if (clockFieldTimeType == ClockFieldTimeType.Hours)
        {
            // Hours take the typed value directly, while minutes and seconds are kept from the
            // current settings.
            clockSettings.Time = new TimeSpan(value, clockSettings.Time.Minutes, clockSettings.Time.Seconds);
        }
        else if (clockFieldTimeType == ClockFieldTimeType.Minutes)
        {
            clockSettings.Time = new TimeSpan((int)clockSettings.Time.TotalHours, value, clockSettings.Time.Seconds);
        }
        else if (clockFieldTimeType == ClockFieldTimeType.Seconds)
        {
            clockSettings.Time = new TimeSpan((int)clockSettings.Time.TotalHours, clockSettings.Time.Minutes, value);
        }
        else if (clockFieldTimeType == ClockFieldTimeType.Increment)
        {
            clockSettings.Delay = value;
        }

        if (clockFieldType == ClockFieldType.Common)
        {
            ClockController.Instance.SetBothClockSettings(clockSettings);
        }
        else if (clockFieldType == ClockFieldType.Black)
        {
            ClockController.Instance.SetBlackClockSettings(clockSettings);
        }
        else if (clockFieldType == ClockFieldType.White)
        {
            ClockController.Instance.SetWhiteClockSettings(clockSettings);
        }
    }
}
