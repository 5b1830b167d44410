/// <summary>
/// Declares no members of its own, so it behaves exactly like CustomPanel.
/// </summary>
public class GameModesPanel : CustomPanel
{

}
