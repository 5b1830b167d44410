/// <summary>
/// State of an item: default, free, owned, or usable for a limited time.
/// </summary>
public enum ItemState { Default, Free, Owned, TempUsage}
