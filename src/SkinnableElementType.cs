using UnityEngine;

/// <summary>
/// Kinds of UI elements that a skin styles, numbered 0 through 15 in declared order.
/// </summary>
public enum SkinnableElementType {Panel, Button ,ButtonFrame, ToggleBase, Toggle, ImageFrame, Image, Underbox, ToggleAnimator, Divider, ThinButton, ThinButtonFrame, SquareButton, SquareFrame, SquareBoard, TextBackground}
