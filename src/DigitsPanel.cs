/*
 * Relays presses of its child 3D buttons as DigitPressed events carrying each button's label, and
 * switches all of the buttons on or off together.
 */
using System;
using UnityEngine;

public class DigitsPanel : MonoBehaviour
{
    private UIButton3D[] digitButtons;

    public static readonly int[] DIGITS = {1, 2, 3, 4, 5, 6, 7, 8, 9};
    public event Action<string> DigitPressed;

    private void Awake()
    {
        // Collected once; GetComponentsInChildren also includes this object and skips inactive
        // children.
        digitButtons = GetComponentsInChildren<UIButton3D>();
        foreach (UIButton3D button in digitButtons)
        {
            button.AdditionalOnClick += OnButtonClick;
        }
    }

    private void OnButtonClick(UIButton3D button)
    {
        DigitPressed.SafeInvoke(button.GetLabel());
    }

    public void SetActiveButtons(bool active)
    {
        foreach (UIButton3D button in digitButtons)
        {
            button.SetActive(active);
        }
    }
}
