/*
 * A hold button: the base click fires on a deep enough push, and OnClickEnd fires with vibration
 * and sound when the card rises above the click depth, or when contact ends while the button is
 * still pressed.
 */
using UnityEngine;
using UnityEngine.Events;

public class UIPushButton3D : UIButton3D
{
    public UnityEvent   OnClickEnd;

    protected override void OnCardMovedUp()
    {
        if (isPressed)
        {
            Debug.Log("<color=#dbe0e0ff>Input:</color> " + name + " left");
            OnClickEnd.Invoke();
            VibrationManager.LongVibrate();
            Singleton<SoundManager>.Instance.PlaySound(SoundType.ButtonClicked, transform);
        }

        base.OnCardMovedUp();
    }

    protected override void OnCardContactEnd(Collider card)
    {
        base.OnCardContactEnd(card);

        if (isPressed)
        {
            Debug.Log("<color=#dbe0e0ff>Input:</color> " + name + " left");
            OnClickEnd.Invoke();
            VibrationManager.LongVibrate();
            Singleton<SoundManager>.Instance.PlaySound(SoundType.ButtonClicked, transform);
            // Cleared here because the base OnCardContactEnd leaves isPressed set, so the release
            // fires only once.
            isPressed = false;
        }
    }
}
