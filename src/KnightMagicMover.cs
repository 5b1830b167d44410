/*
 * Knight variant of the magic mover. Moves run with the piece on layer 13, and the piece goes back
 * to layer 14 when the move completes or the mover resets. It plays knight attack and walk sounds.
 */
using System.Collections;
using UnityEngine;

public class KnightMagicMover : MagicMover
{
    protected override IEnumerator GoTo(Vector3 targetPosition)
    {
        piece.gameObject.layer = 13;
        yield return base.GoTo(targetPosition);
        piece.gameObject.layer = 14;
    }

    public override void ResetMover()
    {
        base.ResetMover();
        piece.gameObject.layer = 14;
    }

    protected override int PlayAttackSound()
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundType.KnightAttack, transform, IntensityLevel.Medium);
        // The attack is a one-shot sound, so -1 is returned instead of an id from StartSound.
        return -1;
    }

    protected override int PlayWalkSound()
    {
        return Singleton<SoundManager>.Instance.StartSound(SoundType.KnightWalk, true, transform);
    }
}
