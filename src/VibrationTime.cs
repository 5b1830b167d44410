/// <summary>
/// Named lengths of the short buzzes the phone gives when it touches something in the scene.
/// </summary>
public enum VibrationTime
{
    PhoneCollidedWithChess_15ms,
    PhoneCollidedWithTable_15ms,
    PhoneCollidedWithGrabber_15ms,
    PhoneCollidedWithCard_15ms
}
