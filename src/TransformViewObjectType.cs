/// <summary>
/// Selects which transform is used: the object's own, its parent, its root, or its first child.
/// </summary>
public enum TransformViewObjectType
{
    This,
    Parent,
    Root,
    FirstChild
}
