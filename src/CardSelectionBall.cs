/*
 * Keeps a hint particle flat on the ground under the ball, at height 0.017 with a fixed rotation.
 * While the ball is over a real board point, the particle's size follows the ball's height;
 * otherwise it shrinks to zero. Init records the particle's scale as the full size that Update
 * grows it to.
 */
using Scripts.Extensions;
using UnityEngine;

public class CardSelectionBall : SelectionBall
{
    // FIELDS: --------------------------------------------------------------------------------------/

    [SerializeField]
    private ParticleSystem hintParticle;
    private Vector3 hintStartScale;

    // METHODS: -------------------------------------------------------------------------------------/

    public override void Init()
    {
        base.Init();
        hintStartScale = hintParticle.transform.localScale;
    }

    #region UNITY CALLBACKS
    private void Update()
    {
        hintParticle.transform.position = transform.position.SetY(0.017f);
        hintParticle.transform.rotation = Quaternion.Euler(0, -90, 90);

        if (Board.WorldToBoardPoint(transform.position).IsReal && transform.position.y >= 0.017f)
        {
            // InverseLerp(1, 0.5, y) maps height to size: at y 1 or above the hint has zero scale,
            // at 0.75 it has half its start scale, and at 0.5 or below it has its full start
            // scale.
            hintParticle.transform.localScale = Vector3.Lerp(Vector3.zero, hintStartScale,
            Mathf.InverseLerp(1f, 0.5f, transform.position.y));
            return;
        }

        hintParticle.transform.localScale = Vector3.MoveTowards(hintParticle.transform.localScale, Vector3.zero, 2 * Time.deltaTime);
    }
    #endregion
}
