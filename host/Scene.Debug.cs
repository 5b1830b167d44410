namespace Host
{
    /// <summary>
    /// The debug tools on the screen.
    /// </summary>
    public partial class Scene
    {
        private void BuildDebug()
        {
        }
    }
}
