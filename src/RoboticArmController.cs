/*
 * Runs an AR robotic arm around an ad. When an ad is being prepared, the arm either wakes up out
 * of an open settings box and grows a chain of spawned segments so its screen reaches the camera,
 * or, with no settings box visible, slides up in front of the camera; then the ad is shown. When
 * the ad has been shown, spawned segments are destroyed, cached poses are restored and the arm
 * retracts, waiting for the other hand before the box closes. The coroutines share the parts list,
 * the coroutine handles, isPlayer and IsActive. Awake must cache the default poses before either
 * ad event arrives.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Vuforia;
using Scripts.Extensions;

public class RoboticArmController : MonoBehaviour
    {
        /// <summary>
        /// Compared against squared magnitudes, so 0.0002 means a real distance of about 0.014
        /// units.
        /// </summary>
        private const float DISTANCE_THRESHOLD = 0.0002f;
        /// <summary>
        /// Seconds after which a paused retraction (backwardStep near zero) resumes at default
        /// speed.
        /// </summary>
        private const float OTHER_PLAYER_WAITING_TIME = 7.5f;
        /// <summary>
        /// Per-frame increment of the retraction lerp parameter; at 0.05 a lerp from 0.05 reaches 1
        /// after 20 frames.
        /// </summary>
        private const float DEFAULT_BACKWARD_SPEED = 0.05f;

        [SerializeField]
        private GameObject armPrefab;
        [SerializeField]
        private Transform spawnPoint;
        [SerializeField]
        private GameObject screenObject;
        [SerializeField]
        private List<FollowArmTarget> startParts;
        [SerializeField]
        private Animator startAnimator;
        [SerializeField]
        private bool isPlayer;
        [SerializeField]
        private Transform cameraTarget;
        /// <summary>
        /// BackwardMovement waits until this hand is no longer active before closing the settings
        /// box.
        /// </summary>
        [SerializeField]
        private RoboticArmController otherHand;
        [SerializeField]
        private Transform otherScreen;
        [SerializeField]
        private GameObject UIBlackScreen;
        [SerializeField]
        private GameObject UIoverlay;

        /// <summary>
        /// Start parts plus spawned segments; new segments are inserted at index 0, so removing
        /// index 0 until the count equals startParts.Count removes exactly the spawned ones.
        /// </summary>
        private List<FollowArmTarget> parts;
        private List<Vector3> startPartsDefaultPositions;
        private Vector3 screenObjectDefaultPosition;
        private Quaternion screenObjectDefaultRotation;

        /// <summary>
        /// Set to zero for a local non-network second hand, which pauses its retraction until
        /// OTHER_PLAYER_WAITING_TIME passes.
        /// </summary>
        private float backwardStep = DEFAULT_BACKWARD_SPEED;
        /// <summary>
        /// While this handle is non-null, StartAdArmMovementOnPrepareAd starts nothing new.
        /// </summary>
        private Coroutine adMovementCoroutine;
        private Coroutine screenToCameraCoroutine;
        private Coroutine spawnPartsCoroutine;
        /// <summary>
        /// Measured once in Initialize; it is the spacing between segments and the distance that
        /// triggers a new spawn. If the screen is at (0,1,0) and the last start part at (0,0.8,0),
        /// it is 0.2 and partLengthSqr is 0.04.
        /// </summary>
        private float partLength;
        private Transform camera;

        private float partLengthSqr;
        /// <summary>
        /// Read by the other hand's BackwardMovement to know when both arms are done.
        /// </summary>
        public bool IsActive { get; private set; }
        public bool IsNoSettingsStart { get; private set; }

        private void Awake()
        {
            Initialize();
        }

        /// <summary>
        /// Caches the default local poses that ResetArmPositionRotation restores later, so it must
        /// run before anything moves the arm.
        /// </summary>
        private void Initialize()
        {
            // If there is no main camera this only logs and leaves camera unset.
            if (Camera.main != null)
            {
                camera = Camera.main.transform;
            }
            else
            {
                Debug.Log("Can't find main camera");
            }
            parts = new List<FollowArmTarget>();
            parts.AddRange(startParts);
            startPartsDefaultPositions = new List<Vector3>();

            foreach (var part in startParts)
            {
                startPartsDefaultPositions.Add(part.transform.localPosition);
            }

            screenObjectDefaultPosition = screenObject.transform.localPosition;
            screenObjectDefaultRotation = screenObject.transform.localRotation;

            partLength = Vector3.Distance(screenObject.transform.position, parts[parts.Count - 1].transform.position);
            partLengthSqr = partLength * partLength;

            // The arm stays hidden until an ad event activates it.
            startAnimator.gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            AdsManager.PrepareAdvertismentEvent += StartAdArmMovementOnPrepareAd;
            AdsManager.AdvertismentShownEvent += HideAdArmOnAdvertisementShown;
        }

        private void OnDisable()
        {
            AdsManager.PrepareAdvertismentEvent -= StartAdArmMovementOnPrepareAd;
            AdsManager.AdvertismentShownEvent -= HideAdArmOnAdvertisementShown;
        }

        /// <summary>
        /// Picks the wake-up path from the settings box's tracking state and records that choice in
        /// IsNoSettingsStart.
        /// </summary>
        private void StartAdArmMovementOnPrepareAd()
        {
            if (adMovementCoroutine == null)
            {
                if (SettingsTrackingHandler.Instance.IsVisible)
                {
                    IsNoSettingsStart = false;
                    adMovementCoroutine = StartCoroutine(ShowAdArm());
                }
                else
                {
                    IsNoSettingsStart = true;
                    adMovementCoroutine = StartCoroutine(StartMovementWithNoSettings());
                }
            }
        }

        private void HideAdArmOnAdvertisementShown()
        {
            StartCoroutine(HideAdArm());
        }

        /// <summary>
        /// Stops all running arm coroutines, removes spawned segments and resets poses. An arm that
        /// was active then extends briefly in front of the camera and retracts. An inactive arm
        /// only waits for the camera and closes once the settings panel has closed.
        /// </summary>
        private IEnumerator HideAdArm()
        {
            this.SafeStopCoroutine(ref adMovementCoroutine);
            this.SafeStopCoroutine(ref screenToCameraCoroutine);
            this.SafeStopCoroutine(ref spawnPartsCoroutine);

            startAnimator.gameObject.SetActive(true);

            while (parts.Count > startParts.Count)
            {
                Destroy(parts[0].gameObject);
                parts.RemoveAt(0);
            }

            ResetArmPositionRotation();

            if (IsActive)
            {
                UIBlackScreen.SetActive(true);

                // Waits until the Vuforia camera device is running again.
                while (!CameraDevice.Instance.IsActive())
                {
                    yield return null;
                }

                startAnimator.enabled = true;
                // Playing at normalized time 1 jumps to the final wake-up pose; the animator is
                // enabled for one frame to apply it and then disabled so it stops writing the
                // transforms that the code drives.
                startAnimator.Play("ArmWakeUp", 0, 1);
                yield return null;
                startAnimator.enabled = false;

                // Waits up to 0.8 s for the settings box to be tracked. The leftover time
                // lengthens the next move, so wait plus move is about 1.6 s: found after 0.3 s
                // gives timeLeft 0.5 and a 1.3 s move.
                float timeLeft = 0.8f;
                while (!SettingsTrackingHandler.Instance.IsVisible && timeLeft > 0f)
                {
                    timeLeft -= Time.deltaTime;
                    yield return null;
                }

                foreach (var part in parts)
                {
                    part.IsActive = true;
                }


                // Zero skips the timed turn, so the screen only keeps easing toward the target.
                screenToCameraCoroutine = StartCoroutine(ScreenToCamera(0f));
                ScreenToCameraMovement screenMovement = screenObject.GetComponent<ScreenToCameraMovement>();
                // Passing false keeps Movement from vibrating and showing the ad a second time.
                screenMovement.StartScreenToCameraMovement(isPlayer ? camera : cameraTarget, false, 0.8f + timeLeft);

                spawnPartsCoroutine = StartCoroutine(SpawnParts());

                yield return new WaitForSeconds(0.8f + timeLeft);

                this.SafeStopCoroutine(screenToCameraCoroutine);
                screenMovement.StopScreenToCameraMovement();
                this.SafeStopCoroutine(spawnPartsCoroutine);

                UIBlackScreen.SetActive(false);

                yield return new WaitForSeconds(0.2f);
                // Speed is zero only for a non-player hand when the game is not networked; the
                // player and a networked remote retract at default speed.
                if (SettingsTrackingHandler.Instance.IsVisible)
                {
                    backwardStep = !isPlayer && PlayerCard.Remote.IsNetwork || isPlayer ? DEFAULT_BACKWARD_SPEED : 0f;
                    StartCoroutine(BackwardMovement());
                }
                else if (isPlayer)
                {
                    StartCoroutine(BackwardMovementWithNoSettings());
                }
                else
                {
                    // A non-player hand with no tracked box does not animate back and just hides.
                    IsActive = false;
                    startAnimator.gameObject.SetActive(false);
                }
            }
            else
            {
                // The arm was never extended, so it only waits for the camera and a 1.8 s delay
                // before hiding it, waiting first for the panel to close if the box is tracked.
                while (!CameraDevice.Instance.IsActive())
                {
                    yield return null;
                }

                yield return new WaitForSeconds(1.8f);
                if (SettingsTrackingHandler.Instance.IsVisible)
                {
                    StartCoroutine(WaitForSettingsBoxCloseCoroutine());
                }
                else
                {
                    startAnimator.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Touches only start parts and the screen, so callers destroy spawned segments first.
        /// </summary>
        private void ResetArmPositionRotation()
        {
            startAnimator.transform.localPosition = Vector3.zero;
            startAnimator.transform.localRotation = Quaternion.identity;
            for (int i = 0; i < startParts.Count; i++)
            {
                startParts[i].transform.localPosition = startPartsDefaultPositions[i];
            }

            screenObject.transform.localPosition = screenObjectDefaultPosition;
            screenObject.transform.localRotation = screenObjectDefaultRotation;
        }

        /// <summary>
        /// Opens the settings box and waits for the duration it returns. Only the player's hand, or
        /// any hand in a networked game, then plays the wake-up, turns the screen, moves it to the
        /// camera and spawns segments behind it.
        /// </summary>
        private IEnumerator ShowAdArm()
        {
            ResetArmPositionRotation();
            startAnimator.gameObject.SetActive(true);

            yield return new WaitForSeconds(Singleton<SettingsController>.Instance.Rotator.OpenSettingsBox());

            // The hand whose screen is nearer the camera is the player's: a screen 1 unit away
            // against another 2 units away compares 1 < 4, so isPlayer is true.
            isPlayer = (screenObject.transform.position - camera.position).sqrMagnitude < (otherScreen.position - camera.position).sqrMagnitude;

            if (isPlayer|| PlayerCard.Remote.IsNetwork)
            {
                IsActive = true;
                if (!isPlayer)
                {
                    // The non-player hand starts 0.5 s later.
                    yield return new WaitForSeconds(0.5f);
                }

                float startTime = Time.time;

                startAnimator.enabled = true;
                startAnimator.Play("ArmWakeUp", 0, 0);
                Singleton<SoundManager>.Instance.PlaySound(SoundType.ArmToCameraMoving, screenObject.transform, IntensityLevel.Medium);
                // One frame lets the animator enter the ArmWakeUp state before the loop tests it.
                yield return null;

                while (startAnimator.GetCurrentAnimatorStateInfo(0).IsName("ArmWakeUp") && startAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
                {
                    yield return null;
                }

                startAnimator.enabled = false;

                // The rest of a 2 s budget: if the wake-up took 1.4 s, the screen turns for 0.6 s
                // before moving. A non-positive value makes ScreenToCamera skip its timed turn.
                float secondStepTime = 2f - (Time.time - startTime);

                foreach (var part in parts)
                {
                    part.IsActive = true;
                }

                screenToCameraCoroutine = StartCoroutine(ScreenToCamera(secondStepTime));
                ScreenToCameraMovement screenMovement = screenObject.GetComponent<ScreenToCameraMovement>();
                yield return new WaitForSeconds(secondStepTime);

                // Only when isPlayer is true does Movement vibrate and show the ad when it
                // arrives.
                screenMovement.StartScreenToCameraMovement(isPlayer ? camera : cameraTarget, isPlayer);

                spawnPartsCoroutine = StartCoroutine(SpawnParts());
            }
            else
            {
                IsActive = false;
            }
        }
        /// <summary>
        /// When secondStepTime is positive, the screen first turns toward the target in two eased
        /// steps. Then, until stopped, each frame it closes 10% of the remaining angle. LookAt is
        /// called only to sample the target rotation, which is then replaced by the interpolated
        /// one in the same frame.
        /// </summary>
        private IEnumerator ScreenToCamera(float secondStepTime)
        {
            Quaternion startRotation = screenObject.transform.localRotation;
            Transform target = isPlayer ? camera : cameraTarget;
            Vector3 targetUp = target.up.Abs();

            //Первый поворот
            if (secondStepTime > 0)
            {
                // For secondStepTime 0.6, fullTime is 0.85. The first loop advances k at 1/0.765
                // per second until it passes 1.15, and the second loop finishes in about 0.085 s.
                float fullTime = 0.25f + secondStepTime;

                float k = 0f;
                while (k <= 1.15f)
                {
                    k += Time.deltaTime / (fullTime - fullTime * 0.1f);
                    screenObject.transform.LookAt(target, targetUp);
                    var targetRotation = screenObject.transform.localRotation;

                    // LerpUnclamped keeps k values past 1 from being cut off at the target.
                    screenObject.transform.localRotation = Quaternion.LerpUnclamped(startRotation, targetRotation, Quadratic.InOut(k));
                    yield return null;
                }

                startRotation = screenObject.transform.localRotation;
                k = 0f;
                while (k <= 1f)
                {
                    k += Time.deltaTime / (fullTime * 0.1f);
                    screenObject.transform.LookAt(target, targetUp);
                    var targetRotation = screenObject.transform.localRotation;

                    screenObject.transform.localRotation = Quaternion.LerpUnclamped(startRotation, targetRotation, Quadratic.InOut(k));
                    yield return null;
                }
            }

            //Поворот по надобности
            while (true)
            {
                // Uses world rotation here, while the timed steps above work in local rotation.
                startRotation = screenObject.transform.rotation;
                screenObject.transform.LookAt(target, targetUp);
                var targetRotation = screenObject.transform.rotation;

                screenObject.transform.rotation = Quaternion.Lerp(startRotation, targetRotation, 0.1f);
                yield return new WaitForEndOfFrame();
            }
        }
        /// <summary>
        /// Adds a segment when the front part has moved more than partLength away from the spawn
        /// point: at most one per frame. Each new segment follows the previous front. Runs until
        /// HideAdArm stops it.
        /// </summary>
        private IEnumerator SpawnParts()
        {
            while (true)
            {
                if ((spawnPoint.position - parts[0].transform.position).sqrMagnitude > partLengthSqr)
                {
                    GameObject instance = Instantiate(armPrefab, startAnimator.transform, false);
                    instance.transform.localPosition = spawnPoint.localPosition;
                    FollowArmTarget part = instance.GetComponent<FollowArmTarget>();
                    part.SetTarget(parts[0].transform, partLength);
                    part.IsActive = true;

                    parts.Insert(0, part);
                }

                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Entry for when the settings box is not tracked. A non-player hand only marks itself
        /// active in a networked game and hides its rig. The player's rig rises from 3 units below
        /// the camera to 1.7 units ahead over 1.2 s, then comes in to 0.5 units ahead over 0.8 s,
        /// and the ad is shown.
        /// </summary>
        private IEnumerator StartMovementWithNoSettings()
        {
            ResetArmPositionRotation();

            //Нам и так может быть все видно
            isPlayer = (screenObject.transform.position - camera.position).sqrMagnitude < (otherScreen.position - camera.position).sqrMagnitude;
            if (!isPlayer)
            {
                if (PlayerCard.Remote.IsNetwork)
                {
                    IsActive = true;
                    startAnimator.gameObject.SetActive(false);
                }

                yield break;
            }

            float cameraHorizontalDistance = 1.7f;
            float cameraVerticalDistance = 3f;

            // The screen is aimed at the camera while the rig sits at the end point of the motion,
            // before the rig is moved to its start below the camera.
            startAnimator.transform.position = camera.position + 0.5f * camera.forward;
            startAnimator.transform.up = camera.up;

            screenObject.transform.localPosition = screenObjectDefaultPosition;
            screenObject.transform.LookAt(camera, camera.up);

            // Its returned duration is not waited on here.
            Singleton<SettingsController>.Instance.Rotator.OpenSettingsBox();
            IsActive = true;

            startAnimator.transform.position = camera.position + cameraHorizontalDistance * camera.forward + -cameraVerticalDistance * camera.up;

            startAnimator.gameObject.SetActive(true);
            float k = 0f;
            float firstStepTime = 0.8f;
            float secondStepTime = 1.2f;

            Vector3 startPosition = camera.position + cameraHorizontalDistance * camera.forward + -cameraVerticalDistance * camera.up;
            Vector3 targetPosition = camera.position + cameraHorizontalDistance * camera.forward;

            // The steps run in the reverse order of BackwardMovementWithNoSettings, which is why
            // the 1.2 s step and the StepTwo sound come first.
            Singleton<SoundManager>.Instance.PlaySound(SoundType.ArmBackNoTrackingStepTwo, screenObject.transform, IntensityLevel.Medium);
            while (k <= 1f)
            {
                k += Time.deltaTime / secondStepTime;

                startAnimator.transform.position = Vector3.Lerp(startPosition, targetPosition, Quadratic.InOut(k));

                yield return null;
            }

            k = 0f;
            startPosition = startAnimator.transform.position;
            targetPosition = camera.position + 0.5f * camera.forward;

            Singleton<SoundManager>.Instance.PlaySound(SoundType.ArmBackNoTrackingStepOne, screenObject.transform, IntensityLevel.Medium);
            while (k <= 1f)
            {
                k += Time.deltaTime / firstStepTime;

                startAnimator.transform.position = Vector3.Lerp(startPosition, targetPosition, Quadratic.InOut(k));

                yield return null;
            }

            VibrationManager.LongVibrate();
            UIoverlay.SetActive(true);
            Singleton<ShopManager>.Instance.Ads.ShowAd();
        }
        /// <summary>
        /// Closes the box and, for the player, reverses the no-settings entrance in 0.4 s and 0.6 s
        /// steps. It always ends by resetting poses, clearing IsActive and hiding the rig.
        /// </summary>
        private IEnumerator BackwardMovementWithNoSettings()
        {
            Singleton<SettingsController>.Instance.Rotator.CloseSettingsBox();

            if (isPlayer)
            {
                while (parts.Count > startParts.Count)
                {
                    Destroy(parts[0].gameObject);
                    parts.RemoveAt(0);
                }

                ResetArmPositionRotation();

                float cameraHorizontalDistance = 1.7f;
                float cameraVerticalDistance = 3f;

                startAnimator.transform.position = camera.position + 0.5f * camera.forward;
                startAnimator.transform.up = camera.up;
                screenObject.transform.localPosition = screenObjectDefaultPosition;
                screenObject.transform.LookAt(camera, camera.up);

                Vector3 targetPosition = camera.position + cameraHorizontalDistance * camera.forward;
                float k = 0f;
                float firstStepTime = 0.4f;
                float secondStepTime = 0.6f;

                Vector3 startPosition = startAnimator.transform.position;
                Singleton<SoundManager>.Instance.PlaySound(SoundType.ArmBackNoTrackingStepOne, screenObject.transform, IntensityLevel.Medium);
                while (k <= 1f)
                {
                    k += Time.deltaTime / firstStepTime;

                    startAnimator.transform.position = Vector3.Lerp(startPosition, targetPosition, Quadratic.InOut(k));

                    yield return null;
                }

                k = 0f;
                startPosition = startAnimator.transform.position;
                targetPosition = camera.position + cameraHorizontalDistance * camera.forward + -cameraVerticalDistance * camera.up;

                Singleton<SoundManager>.Instance.PlaySound(SoundType.ArmBackNoTrackingStepTwo, screenObject.transform, IntensityLevel.Medium);
                while (k <= 1f)
                {
                    k += Time.deltaTime / secondStepTime;

                    startAnimator.transform.position = Vector3.Lerp(startPosition, targetPosition, Quadratic.InOut(k));

                    yield return null;
                }
            }

            ResetArmPositionRotation();
            IsActive = false;
            startAnimator.gameObject.SetActive(false);
        }
        /// <summary>
        /// Retracts the chain into the spawn point. Part following is switched off, and each frame
        /// the front part is lerped toward the spawn point; every other part is placed partLength
        /// along its predecessor's forward axis, with the screen after the last one. The front
        /// spawned part is destroyed on arrival and the lerp restarts for the next. Once only start
        /// parts remain, the front dips 0.1 below the spawn point and bounces back.
        /// </summary>
        private IEnumerator BackwardMovement()
        {
            foreach (var part in parts)
            {
                part.IsActive = false;
            }

            Vector3 firstPosition = parts[0].transform.localPosition;
            // Start rotation of the part at index startParts.Count, which is later lerped to
            // Euler(-90,0,0).
            Quaternion starterRotation = parts.Count > startParts.Count ? parts[startParts.Count].transform.localRotation : Quaternion.identity;
            
            float k = backwardStep;

            bool lastBounce = false;
            float startTime = Time.time;
            int backSound = Singleton<SoundManager>.Instance.StartSound(SoundType.ArmBackToBoxMoving, false, screenObject.transform);
            // Keeps going while spawned parts remain, or until the front part is within threshold
            // of the spawn point after the bounce.
            while (parts.Count > startParts.Count || ((parts[0].transform.position - spawnPoint.transform.position).sqrMagnitude >= DISTANCE_THRESHOLD || !lastBounce))
            {
                if (Mathf.Abs(backwardStep) < 0.01f)
                {
                    if (Time.time - startTime > OTHER_PLAYER_WAITING_TIME || PlayerCard.Remote.IsNetwork)
                    {
                        backwardStep = DEFAULT_BACKWARD_SPEED;
                    }
                }

                // The front part aims at a point two part lengths above the spawn point.
                parts[0].transform.LookAt(spawnPoint.position + spawnPoint.up * partLength * 2);

                if (parts.Count == startParts.Count)
                {
                    if (parts[0].transform.position.y > spawnPoint.transform.position.y)
                    {
                        parts[0].transform.localPosition = Vector3.Lerp(firstPosition, spawnPoint.localPosition + Vector3.down * 0.1f, k);
                    }
                    else if (!lastBounce)
                    {
                        parts[0].transform.localPosition = Vector3.Lerp(firstPosition, spawnPoint.localPosition + Vector3.down * 0.1f, k);
                        if ((parts[0].transform.localPosition - (spawnPoint.localPosition + Vector3.down * 0.1f)).sqrMagnitude < DISTANCE_THRESHOLD)
                        {
                            // The bounce restarts the lerp at k = 0.1 with step 0.1, so the front
                            // returns to the spawn point in 9 frames.
                            lastBounce = true;
                            k = 0.1f;
                            backwardStep = 0.1f;
                            firstPosition = parts[0].transform.localPosition;
                        }
                    }
                    else
                    {
                        parts[0].transform.localPosition = Vector3.Lerp(firstPosition, spawnPoint.localPosition, k);
                    }
                }
                else
                {
                    parts[0].transform.localPosition = Vector3.Lerp(firstPosition, spawnPoint.localPosition, k);
                }

                for (int i = 1; i < parts.Count; i++)
                {
                    // Rebuilds the chain from the front outward each frame.
                    parts[i].transform.position = parts[i - 1].transform.position + parts[i - 1].transform.forward * partLength;

                    if (i > startParts.Count)
                    {
                        parts[i].transform.LookAt(i == parts.Count - 1 ? screenObject.transform : parts[i + 1].transform);
                    }
                    else
                    {
                        if (i == startParts.Count)
                        {
                            parts[i].transform.localRotation = Quaternion.Lerp(starterRotation, Quaternion.Euler(-90, 0, 0), k);
                        }
                        else
                        {
                            parts[i].transform.LookAt(spawnPoint.position + spawnPoint.up * partLength * (i + 2));
                        }
                    }
                }

                screenObject.transform.position = parts[parts.Count - 1].transform.position + parts[parts.Count - 1].transform.forward * partLength;
                // The screen turns toward Euler(0,0,90) by 9% per frame, and only while the
                // retraction is not paused.
                if (backwardStep > 0.01f)
                {
                    screenObject.transform.localRotation = Quaternion.Lerp(screenObject.transform.localRotation, Quaternion.Euler(0f, 0f, 90f), 0.09f);
                }

                k += backwardStep;

                // The front spawned part has reached the spawn point, so it is removed and the
                // lerp restarts from the new front's current position.
                if ((parts[0].transform.localPosition - spawnPoint.localPosition).sqrMagnitude < DISTANCE_THRESHOLD && parts.Count > startParts.Count)
                {
                    Destroy(parts[0].gameObject);
                    parts.RemoveAt(0);
                    firstPosition = parts[0].transform.localPosition;
                    if (parts.Count > startParts.Count)
                    {
                        starterRotation = parts[startParts.Count].transform.localRotation;
                    }
                    k = backwardStep;
                }

                yield return new WaitForEndOfFrame();
            }

            IsActive = false;
            Singleton<SoundManager>.Instance.StopSound(backSound);
            Singleton<SoundManager>.Instance.PlaySound(SoundType.ArmBackToBoxEnd, screenObject.transform, IntensityLevel.Medium);

            // The box is closed only after both hands have finished retracting.
            while (otherHand.IsActive)
            {
                yield return new WaitForEndOfFrame();
            }

            Singleton<SettingsController>.Instance.Rotator.CloseSettingsBox();
            StartCoroutine(WaitForSettingsBoxCloseCoroutine());
        }

        /// <summary>
        /// Hides the arm only once the settings panel reports closed.
        /// </summary>
        private IEnumerator WaitForSettingsBoxCloseCoroutine()
        {
            while (SettingsPanelRotator.IsOpen)
            {
                yield return null;
            }

            startAnimator.gameObject.SetActive(false);
        }
    }
