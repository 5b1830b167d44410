/*
 * Holds a grabbed chess piece under a card and keeps it matched to this transform every frame. It
 * rights the piece's tilt while the piece is being picked up or is near the surface, slides it
 * sideways under the joint, stops its lowest point from sinking below the surface, and places it
 * when the joint drops below that surface. ConnectPiece and DisconnectPiece switch the piece's
 * kinematics, parent and collider. ConnectBeatenPiece and DisconnectBeatenPiece do the same for a
 * captured piece, which eases into beatenPieceHolder over 0.4 seconds. For the local card, losing
 * tracking while holding a piece starts a three-second auto-detach, which regaining tracking
 * cancels.
 */
namespace Scripts.Extensions
{
    using UnityEngine;
    using System.Collections;

    public class CustomJoint : MonoBehaviour
    {
        // PROPERTIES: ----------------------------------------------------------------------------/

        public ChessPiece CurrentPiece { get; private set; }
        public bool IsPicking { get; private set; }

        // FIELDS: --------------------------------------------------------------------------------/

        #region STANDARD
        [SerializeField]
        private PlayerCard card;
        [SerializeField]
        private Transform pieceHolder;
        public Transform beatenPieceHolder;

        private Transform chessTop;

        /// <summary>
        /// Joint position from the last time the local card was visible; a piece released while
        /// tracking is lost is dropped here.
        /// </summary>
        private Vector3 lastVisiblePosition;

        private float pickingAmount;
        private float maxPickingAmount;
        /// <summary>
        /// Height of the top point above the piece's origin, set by UpdateTopPoint.
        /// </summary>
        private float chessTopY;

        private Vector3 pickingUpDirection;
        /// <summary>
        /// Latched once picking reaches PICKING_AMOUNT_TO_MID_POINT_IN_PERCENTS. After that the
        /// piece can no longer tip back, and a piece pushed under the surface is placed.
        /// </summary>
        private bool isPickingMidPointPassed;

        private ChessPiece beatenPiece;
        private Vector3 beatenPieceStartPos;
        private Vector3 beatenPieceEndPos;
        private Quaternion beatenPieceStartRot;

        private Coroutine autoDetachCoroutine;

        private float beatenPieceLerpTime;

        private const float DISTANCE_FROM_GROUND_TO_AUTOROTATE = 0.15f;
        private const float PICKING_AMOUNT_TO_MID_POINT_IN_PERCENTS = 0.62f;
        private const float ANGLE_LIMIT_FOR_AUTOROTATION_IN_DEGREES = 0f;
        private const float PICKING_CHESS_Y = 0.13f;

        private const float AUTO_DETACH_TIME = 3f;
        #endregion

        // METHODS: -------------------------------------------------------------------------------/

        #region UNITY CALLBACKS
        private void Start()
        {
            if (card.IsLocal)
                ManipulatorTrackingHandler.VisibilityChanged += OnTrackingChanged;
        }

        private void OnDestroy()
        {
            if (card.IsLocal)
                ManipulatorTrackingHandler.VisibilityChanged -= OnTrackingChanged;
        }

        private void Update()
        {
            if (CurrentPiece == null) return;

            if (card.IsLocal && card.Components.CardSync.IsVisibleForLocal)
            {
                lastVisiblePosition = transform.position;
            }


            // Rotation runs while picking, or while the joint is below the surface plus chessTopY
            // plus 0.15; with SurfaceY 0 and chessTopY 0.1, that means below 0.25.
            if (IsPicking || transform.position.y < CurrentPiece.SurfaceY + chessTopY + DISTANCE_FROM_GROUND_TO_AUTOROTATE)
            {
                UpdateRotation();
            }

            UpdatePosition();

            // UpdatePosition may call card.CallPlacePiece, so CurrentPiece is checked again before
            // it is used.
            if (CurrentPiece == null) return;

            // Piece is fallen
            if (transform.position.y < CurrentPiece.SurfaceY && !BoardRevealer.InTransition)
            {
                card.CallPlacePiece(CurrentPiece);
            }


            // Beaten piece lerp
            if (beatenPiece == null || beatenPieceLerpTime > 0.4f)
            {
                return;
            }

            // Eases the beaten piece over 0.4 seconds: at 0.2 seconds it is halfway in both
            // position and rotation, and the check above stops the easing once the time passes
            // 0.4.
            beatenPieceLerpTime += Time.deltaTime;
            var value = beatenPieceLerpTime / 0.4f;
            beatenPiece.transform.localRotation = Quaternion.Slerp(beatenPieceStartRot, Quaternion.identity, value);
            beatenPiece.transform.localPosition = Vector3.Lerp(beatenPieceStartPos, beatenPieceEndPos, value);
        }
        #endregion

        #region EVENTS CALLBACKS
        public void ConnectBeatenPiece(ChessPiece piece)
        {
            beatenPiece = piece;
            beatenPiece.transform.SetParent(beatenPieceHolder);
            beatenPiece.Rigidbody.isKinematic = true;
            beatenPiece.Collider.enabled = false;

            var topPosition = beatenPiece.Strategies.CurrentStrategy.TopPoint.localPosition;

            beatenPieceStartPos = beatenPiece.transform.localPosition;
            // Offsets the piece by its scaled top point, so once the rotation reaches identity
            // that top point sits at the holder's origin.
            beatenPieceEndPos = -Vector3.Scale(topPosition, beatenPiece.transform.localScale);
            beatenPieceStartRot = beatenPiece.transform.localRotation;
            beatenPieceLerpTime = 0;
        }

        public void DisconnectBeatenPiece(ChessPiece piece)
        {
            if (beatenPiece != piece)
            {
                // A mismatch only logs; the stored beaten piece is still the one released.
                Debug.LogWarning("Try to disconnect other piece");
            }

            if (beatenPiece == null) { return; }

            if (card.IsLocal && !card.Components.CardSync.IsVisibleForLocal)
            {
                // While tracking is lost, the piece is dropped where the joint was last seen
                // instead of at the joint's current pose.
                beatenPiece.transform.position = lastVisiblePosition;
            }

            beatenPiece.ResetPlayerCard();
            
            beatenPiece.Rigidbody.isKinematic = false;
            beatenPiece.Collider.enabled = true;
            beatenPiece.transform.SetParent(beatenPiece.DefaultParent, true);
            card.PlaceBeatenPieceInternal(beatenPiece);

            beatenPiece = null;
        }

        public void ConnectPiece(ChessPiece piece)
        {
            piece.transform.SetParent(pieceHolder);
            CurrentPiece = piece;

            // Double protection or bad cards synchronization
            beatenPiece = null;

            UpdateTopPoint();

            CurrentPiece.Rigidbody.isKinematic = true;
            CurrentPiece.Collider.enabled = true;

            // A piece tilted by 10 degrees or more starts in picking mode and is righted as it is
            // lifted, beginning from the up direction recorded below.
            if (Vector3.Angle(CurrentPiece.transform.up, Vector3.up) >= 10)
            {
                IsPicking = true;
            }

            pickingUpDirection = CurrentPiece.transform.up;
        }

        public void DisconnectPiece(ChessPiece piece)
        {
            IsPicking = false;
            isPickingMidPointPassed = false;

            if (CurrentPiece != piece)
            {
                Debug.LogWarning("Try to disconnect other piece");
                // On a mismatch the held piece is released first, then the requested one, so
                // neither stays kinematic.
                DisconnectPiece(CurrentPiece);
                CurrentPiece = piece;
            }

            if (CurrentPiece == null) { return; }

            if (card.IsLocal && !card.Components.CardSync.IsVisibleForLocal)
            {
                CurrentPiece.transform.position = lastVisiblePosition;
            }

            CurrentPiece.Rigidbody.isKinematic = false;
            CurrentPiece.Collider.enabled = true;
            CurrentPiece.transform.SetParent(CurrentPiece.DefaultParent, true);

            CurrentPiece = null;
        }
        #endregion

        public void UpdateTopPoint()
        {
            chessTop = CurrentPiece.Strategies.CurrentStrategy.TopPoint;
            // Example: a top point at local y 2 with lossy scale y 0.05 gives chessTopY 0.1.
            chessTopY = chessTop.localPosition.y * chessTop.lossyScale.y;
        }

        private void UpdateRotation()
        {
            Vector3 desiredUpVec;

            if (IsPicking)
            {
                // Measures lift from height 0.13 in units of top-point height: joint y 0.2 with
                // chessTopY 0.1 gives 0.7, which passes the 0.62 mid point and latches
                // maxPickingAmount.
                pickingAmount = (transform.position.y - PICKING_CHESS_Y) / chessTopY;
                if (!isPickingMidPointPassed)
                {
                    if (pickingAmount >= PICKING_AMOUNT_TO_MID_POINT_IN_PERCENTS)
                    {
                        isPickingMidPointPassed = true;
                        maxPickingAmount = pickingAmount;
                    }
                    else
                    {
                        maxPickingAmount = -10;
                    }
                }

                if (isPickingMidPointPassed)
                {
                    if (pickingAmount > maxPickingAmount)
                    {
                        maxPickingAmount = pickingAmount;
                    }
                    // Uses the highest amount reached, so lowering the card after the mid point
                    // never tilts the piece back.
                    desiredUpVec = Vector3.Lerp(pickingUpDirection, Vector3.up, maxPickingAmount);
                }
                else
                {
                    // Before the mid point, the current amount is used, with values below 0
                    // treated as 0.
                    desiredUpVec = Vector3.Lerp(pickingUpDirection, Vector3.up, pickingAmount < 0 ? 0 : pickingAmount);
                }

                // End picking at 5 degrees
                if (Vector3.Angle(CurrentPiece.transform.up.normalized, Vector3.up) < 5)
                {
                    IsPicking = false;
                    isPickingMidPointPassed = false;
                    // Setting both amounts to -10 puts them below any real lift, ready for the
                    // next pick.
                    pickingAmount = -10;
                    maxPickingAmount = -10;
                }
            }
            else
            {
                desiredUpVec = Vector3.up;
            }

            var startRotation = CurrentPiece.transform.rotation;
            var startPosition = CurrentPiece.transform.position;

            var angleToRotate = Vector3.Angle(CurrentPiece.transform.up.normalized, desiredUpVec.normalized);

            if (IsPicking || (angleToRotate <= ANGLE_LIMIT_FOR_AUTOROTATION_IN_DEGREES && angleToRotate >= 1f))
            {
                // Rotates around the joint so the piece pivots under the card; the full result is
                // then taken as the target.
                CurrentPiece.transform.RotateAround(transform.position,
                    Vector3.Cross(CurrentPiece.transform.up.normalized, desiredUpVec.normalized).normalized,
                    angleToRotate);

                var calculatedRotation = CurrentPiece.transform.rotation;
                var calculatedPosition = CurrentPiece.transform.position;


                // Limits turning to 180 degrees per second and moves the position by the same
                // fraction. A 30 degree target with deltaTime 0.1 allows 18 degrees, so value 0.6
                // puts the piece 60% of the way to the calculated position.
                CurrentPiece.transform.rotation = Quaternion.RotateTowards(startRotation, calculatedRotation, 180 * Time.deltaTime);


                var oldAngle = Quaternion.Angle(startRotation, calculatedRotation);
                if (oldAngle != 0)
                {
                    var newAngle = Quaternion.Angle(startRotation, CurrentPiece.transform.rotation);
                    var value = newAngle / oldAngle;
                    CurrentPiece.transform.position = Vector3.Lerp(startPosition, calculatedPosition, value);
                }
            }
        }

        private void UpdatePosition()
        {
            ShiftToJoint();
            var isMoved = MoveOrDisconnectIfPieceIsLowerBoard();
            if (isMoved) return;

            MoveIfJointIsLowerPiece();
        }

        private void ShiftToJoint()
        {
            var standPos = transform.position;
            var joinPos = chessTop.position;
            standPos.y = 0;
            joinPos.y = 0;
            var distance = (standPos - joinPos).sqrMagnitude;
            // 0.0016 is a squared distance, so shifting starts when the top point is more than
            // 0.04 sideways from the joint.
            if (distance > 0.0016f && !CurrentPiece.IsFallen)
            {
                // The target is where the piece's origin would be with its top point at the joint;
                // the piece moves toward it at 0.3 per second with its height kept.
                var newPosition = Vector3.MoveTowards(CurrentPiece.transform.position, transform.position + (CurrentPiece.transform.position - chessTop.position), Time.deltaTime * 0.3f);
                newPosition.y = CurrentPiece.transform.position.y;

                CurrentPiece.transform.position = newPosition;
            }
        }

        private bool MoveIfJointIsLowerPiece()
        {
            // The joint is more than 0.03 below the piece's top: the piece is set onto the surface
            if (chessTop.position.y - transform.position.y > 0.03f)
            {
                // Lowers the piece at 0.3 per second and may use a cached surface even when
                // HaveSurface is false.
                MovePiece(Time.deltaTime * 0.3f, CurrentPiece.SurfaceY, true);
                return true;
            }

            return false;
        }

        // Returns true if piece moved or placed
        private bool MoveOrDisconnectIfPieceIsLowerBoard()
        {
            // A fallen piece is held 0.005 above the surface, while an upright one may sink 0.005
            // below it.
            var surfaceY = CurrentPiece.IsFallen ?
                CurrentPiece.SurfaceY + 0.005f :
                CurrentPiece.SurfaceY - 0.005f;

            // The point on the collider closest to a spot one unit under the origin stands in for
            // the piece's lowest point. If that point is below surfaceY, the piece is placed once
            // the mid point has passed; otherwise it is lifted by up to 1 unit in one step.
            if (surfaceY - CurrentPiece.Collider.ClosestPoint(CurrentPiece.transform.position + Vector3.down).y > 0.000f)
            {
                if (isPickingMidPointPassed)
                {
                    card.CallPlacePiece(CurrentPiece);
                }
                else
                {
                    MovePiece(1f, surfaceY);
                }

                return true;
            }

            return false;
        }

        private void MovePiece(float maxDistance, float surfaceY, bool canUseCachedSurface = false)
        {
            if (!CurrentPiece.HaveSurface && !canUseCachedSurface) return;

            // Shifts the piece so its lowest point lands on surfaceY: with the origin at 0.05, the
            // lowest point at 0.01 and the surface at 0.02, clampedY is 0.06.
            var clampedY = CurrentPiece.transform.position.y + (surfaceY - CurrentPiece.Collider
                .ClosestPoint(CurrentPiece.transform.position + Vector3.down).y);

            CurrentPiece.transform.position = Vector3.MoveTowards(CurrentPiece.transform.position,
                CurrentPiece.transform.position.SetY(clampedY), maxDistance);
        }

        private void OnTrackingChanged(bool isCardVisible)
        {
            // Acts only while the card holds a piece: a hidden card starts the auto-detach timer
            // and a visible one stops it.
            if (card.CurrentPiece != null)
            {
                if (isCardVisible)
                {
                    this.SafeStopCoroutine(autoDetachCoroutine);
                }
                else
                {
                    autoDetachCoroutine = StartCoroutine(AutoDetach());
                }
            }
        }

        private IEnumerator AutoDetach()
        {
            yield return new WaitForSeconds(AUTO_DETACH_TIME);

            // After 3 seconds unseen, the beaten piece is released, the card's beaten piece is
            // cleared and the held piece is placed through the card.
            DisconnectBeatenPiece(beatenPiece);
            card.BeatenPiece = null;
            card.PlacePieceInternal(CurrentPiece);
        }
    }
}
