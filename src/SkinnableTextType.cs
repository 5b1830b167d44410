/// <summary>
/// Text roles that a skin styles, numbered 0 to 3.
/// </summary>
public enum SkinnableTextType {PanelText, ButtonText, NumberText, OnWhiteBackgroundText}
