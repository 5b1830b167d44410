/// <summary>
/// Which kind of text component a localized string targets: UI text or a text mesh.
/// </summary>
public enum LocalizableTextType { TextUI, TextMesh}
