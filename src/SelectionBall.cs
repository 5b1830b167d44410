/*
 * Shows a particle ball and shrinks it as a MagicMover approaches its target. The mover's first
 * distance report sets the scale range; later reports rescale the particle, and Disable puts back
 * the captured position and scale and unsubscribes both handlers.
 */
using UnityEngine;

public class SelectionBall : MonoBehaviour
    {
        [SerializeField] 
        private ParticleSystem selectionBallParticle;

        private MagicMover currentMover;
        private float maxDistance;
        private float endDistance;

        private Vector3 startPosition;
        private Vector3 startScale;
        protected bool initialized = false;

        
        private void Awake()
        {
            if (!initialized)
                Init();
        }

        public virtual void Init()
        {
            initialized = true;

            // Captured once so that Restore and every shrink step scale from the original size.
            startScale = selectionBallParticle.transform.localScale;
            startPosition = transform.localPosition;
        }

        public void Enable()
        {
            gameObject.SetActive(true);
        }

        public void Disable()
        {
            Restore();
            gameObject.SetActive(false);
        }

        public void AddDistanceEvent(MagicMover mover)
        {
            currentMover = mover;
            // The first report sets the range, so call this when the move begins.
            currentMover.DistanceToTargetUpdated += SetStartSize;
        }

        private void SetStartSize(float distance)
        {
            // The ball spans the first half of the approach: a start distance of 10 gives
            // maxDistance 5 and endDistance 5.
            maxDistance = distance * 0.5f;
            endDistance = distance - maxDistance;

            currentMover.DistanceToTargetUpdated -= SetStartSize;
            currentMover.DistanceToTargetUpdated += UpdateCurrentSize;
        }

        private void UpdateCurrentSize(float distance)
        {
            // With the numbers above, distance 10 gives rate 1, 7.5 gives 0.5 and 5 gives 0.
            float rate = (distance - endDistance) / maxDistance;

            if (rate < 0f)
            {
                // Past the end distance the handler detaches, leaving the last scale in place.
                currentMover.DistanceToTargetUpdated -= UpdateCurrentSize;
                return;
            }
            
            if (rate > 1f)
                rate = 1f;

            selectionBallParticle.transform.localScale = startScale * rate;
        }
        
        private void Restore()
        {
            transform.localPosition = startPosition;
            selectionBallParticle.transform.localScale = startScale;

            if (currentMover == null)
                return;
            
            // Removes whichever handler is still attached, so re-enabling never doubles updates.
            currentMover.DistanceToTargetUpdated -= SetStartSize;
            currentMover.DistanceToTargetUpdated -= UpdateCurrentSize;
        }

    }
