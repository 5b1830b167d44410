/// <summary>
/// State of an element: off, on, or changing between the two.
/// </summary>
public enum ElementState { Disabled, Enabled, Transition}
