/*
 * Keeps one child button selected by making it non-interactive and re-enabling the previous one.
 * It hooks OnClickBeforeDelay, so the selection changes at press time rather than after the delay.
 * Buttons that are non-interactive at Start count as preselected; if there are none, the first
 * button is selected.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIButton3DRadioGroup : MonoBehaviour
{
    private List<UIButton3D> buttons;

    private UIButton3D currentClickedButton;

    private void Start()
    {
        buttons = GetComponentsInChildren<UIButton3D>().ToList();
        bool anyPreselected = false;
        foreach (var button in buttons)
        {
            if (!button.IsActive())
            {
                // If several buttons are preselected, the last one wins.
                OnButtonClick(button);
                anyPreselected = true;
            }
            button.OnClickBeforeDelay += OnButtonClick;
        }
        if (!anyPreselected && buttons.Count > 0)
        {
            OnButtonClick(buttons[0]);
        }
    }

    public void OnButtonClick(UIButton3D clickedButton)
    {
        if (currentClickedButton != null)
        {
            currentClickedButton.SetActive(true);
        }

        currentClickedButton = clickedButton;
        currentClickedButton.SetActive(false);
    }
}
