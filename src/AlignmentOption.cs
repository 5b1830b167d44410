/// <summary>
/// Layout choices: vertical, or horizontal aligned to the left or the right.
/// </summary>
public enum AlignmentOption 
{
    Vertical,
    HorizontalLeft,
    HorizontalRight
}
