/// <summary>
/// MagicMover variant that loops the QueenWalk sound while walking.
/// </summary>
public class QueenMagicMover : MagicMover
{
    protected override int PlayWalkSound()
    {
        return Singleton<SoundManager>.Instance.StartSound(SoundType.QueenWalk, true, transform);
    }
}
