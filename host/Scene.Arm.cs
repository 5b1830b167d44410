namespace Host
{
    /// <summary>
    /// The robotic ad arm in the settings box and the shop's ad screen.
    /// </summary>
    public partial class Scene
    {
        private void BuildArm()
        {
        }
    }
}
