/*
 * Builds the hand card's marker and three player cards: this phone's, placed on the marker, and
 * the partner's and spectator's spare, placed across at (0, 0.5, 0.9). Each card gets a grabber
 * with a default and a magic strategy, a joint that holds carried and beaten pieces, and a
 * tooltip. Only the local card gets the grabber trigger, clock, arrow and shake check; remote
 * cards get a RemoteView instead. Components that point back to the card are added with null and
 * filled in once the PlayerCard component exists.
 */
using Scripts.Extensions;

using TMPro;

using UnityEngine;

namespace Host
{
    /// <summary>
    /// The hand card's marker and the player cards: this phone's, the partner's and the spectator's
    /// spare, each with its grabbers, joint, tooltip and clock.
    /// </summary>
    public partial class Scene
    {
        /// <summary>
        /// Keeps only the card built with isLocal set; the two remote cards are not stored here.
        /// </summary>
        private PlayerCard localCard;

        /// <summary>
        /// The grabber and, further out, the joint sit to one side of the card; HandSwitcher mirrors
        /// the side for the hand that holds it, so a carried piece hangs on that hand's side.
        /// </summary>
        private static readonly Vector3 GRABBER_SIDE = new Vector3(0.02f, 0f, 0f);
        /// <summary>
        /// The joint sits 0.06 out, so it is 0.04 beyond the grabber's 0.02.
        /// </summary>
        private static readonly Vector3 JOINT_SIDE = new Vector3(0.06f, 0f, 0f);

        private void BuildCard()
        {
            ManipulatorTrackingHandler handler;
            cardMarker = Marker("card", "CardTarget", out handler).transform;
            cardMarker.position = new Vector3(0f, 0.5f, -0.6f);

            // The local card is built at the marker's position, so the marker must be placed
            // first.
            localCard = BuildPlayerCard("PlayerCard", true, false);
            BuildPlayerCard("RemotePlayerCard", false, false);
            BuildPlayerCard("RemoteSparePlayerCard", false, true);
        }

        private PlayerCard BuildPlayerCard(string name, bool isLocal, bool isSpare)
        {
            var card = Root(name);
            card.transform.position = isLocal ? cardMarker.position : new Vector3(0f, 0.5f, 0.9f);
            var model = Child(card, "CardModel");
            Art(model, new Vector3(0.09f, 0.002f, 0.055f));

            // The magnet hangs at the card's tip; its trigger is what touches pieces and buttons.
            var grabber = Child(card, "Grabber", GRABBER_SIDE);
            var defaultGrabber = Child(grabber, "DefaultGrabber");
            var magnet = Child(defaultGrabber, "Magnet");
            Art(magnet, new Vector3(0.02f, 0.02f, 0.02f));
            var arrow = Child(defaultGrabber, "Arrow");
            Art(arrow, new Vector3(0.02f, 0.02f, 0.02f));
            arrow.SetActive(false);
            var defaultStrategy = defaultGrabber.AddComponent<DefaultGrabberStrategy>();

            var magicGrabber = Child(grabber, "MagicGrabber");
            // The wand reaches a little below the card: a piece it touches is the target, a square of
            // the board (the gameBoard zone) the place to walk to.
            var magicCollider = Box(magicGrabber, new Vector3(0.04f, 0.06f, 0.04f), true, new Vector3(0f, -0.03f, 0f));
            magicGrabber.tag = "playerCard";
            var effects = Child(magicGrabber, "MagicEffects");
            var defaultParticle = Child(effects, "DefaultParticle");
            defaultParticle.AddComponent<ParticleSystem>();
            var selectedParticle = Child(effects, "SelectedParticle");
            selectedParticle.AddComponent<ParticleSystem>();
            var light = Child(effects, "Light");
            light.AddComponent<MagicGrabberLight>();
            var switcher = Add<MagicEffectsSwitcher>(effects,
                "defaultParticle", defaultParticle, "selectedParticle", selectedParticle,
                "light", light.AddComponent<Light>(),
                "defaultLightColor", new Color(0.5f, 0.3f, 1f), "selectedLightColor", new Color(1f, 0.8f, 0.2f));
            var ball = Child(magicGrabber, "CardSelectionBall", new Vector3(0f, -0.3f, 0f));
            Add<CardSelectionBall>(ball, "selectionBallParticle", Child(ball, "BallParticle").AddComponent<ParticleSystem>(),
                "hintParticle", Child(ball, "HintParticle").AddComponent<ParticleSystem>());
            // The kinematic body lets the trigger follow the card's transform without physics
            // pushing it.
            magicGrabber.AddComponent<Rigidbody>().isKinematic = true;
            var magicStrategy = Add<MagicGrabberStrategy>(magicGrabber, "effectsSwitcher", switcher);
            // The magic grabber starts inactive, so the default strategy's objects are the ones
            // shown at first.
            magicGrabber.SetActive(false);
            var strategies = Add<GrabberStrategies>(grabber, "defaultGrabber", defaultStrategy, "magicGrabber", magicStrategy);

            var jointHolder = Child(card, "JointHolder", JOINT_SIDE);
            var joint = Child(jointHolder, "Joint");
            var pieceHolder = Child(joint, "PieceHolder");
            var beatenHolder = Child(joint, "BeatenPieceHolder", new Vector3(0.05f, 0f, 0f));
            // The card reference is null until the PlayerCard is added; it is set further down.
            var chessJoint = Add<CustomJoint>(joint, "card", null, "pieceHolder", pieceHolder.transform, "beatenPieceHolder", beatenHolder.transform);

            var tooltip = Child(card, "Tooltip", new Vector3(0f, 0.01f, 0f));
            var tooltipText = tooltip.AddComponent<TextMeshPro>();

            // Stays null for remote cards, so their PlayerCardComponents gets no grabber collider
            // and no tooltip.
            Collider grabberCollider = null;
            if (isLocal)
            {
                var colliderObject = Child(card, "GrabberCollider", GRABBER_SIDE);
                // A unit box under a 0.04 scale makes a trigger cube 0.04 on a side at the
                // grabber's offset.
                colliderObject.transform.localScale = ONE * 0.04f;
                colliderObject.tag = "playerCard";
                grabberCollider = Box(colliderObject, ONE, true);
                colliderObject.AddComponent<Rigidbody>().isKinematic = true;
                // Added with a null card, which is filled in after PlayerCard is created. The same
                // holds for GrabberArrow below.
                Add<GrabberScaler>(colliderObject, "card", null);
                colliderObject.AddComponent<PlayerCardVibrations>();
                tooltip.AddComponent<CardTooltip>();
                // The text component is wired after adding because CardTooltip is added without
                // fields.
                Set(tooltip.GetComponent<CardTooltip>(), "tooltipText", tooltipText);

                var clock = Child(card, "CardClock", new Vector3(0f, 0.01f, 0f));
                var clockView = Child(clock, "ClockView");
                Add<CardChessClock>(clock, "clockView", clockView,
                    "blackClockText", Label(clockView, "BlackClock"), "whiteClockText", Label(clockView, "WhiteClock"));
                Add<GrabberArrow>(grabber, "playerCard", null, "magnet", magnet, "magicEffects", effects, "arrow", arrow);
            }
            else
            {
                var view = Child(card, "RemoteView");
                Add<RemotePlayerCardView>(view, "marker", Child(view, "Marker"), "mask", Child(view, "Mask"));
            }

            // PlayerCard comes after the grabber, joint and tooltip objects, so the back
            // references can now be set.
            var playerCard = Add<PlayerCard>(card, "isLocal", isLocal, "isSpare", isSpare);
            Set(chessJoint, "card", playerCard);
            if (isLocal)
            {
                // Safe to dereference only in this branch, where grabberCollider was created.
                Set(grabberCollider.GetComponent<GrabberScaler>(), "card", playerCard);
                Set(grabber.GetComponent<GrabberArrow>(), "playerCard", playerCard);
            }
            Add<PlayerCardComponents>(card, "grabberCollider", grabberCollider, "strategies", strategies,
                "chessJoint", chessJoint, "tooltip", isLocal ? tooltip.GetComponent<CardTooltip>() : null);
            card.AddComponent<PlayerCardLogic>();
            Add<GlobalCalls>(card, "cubesHighlighter", cubesHighlighter, "sessionsManager", sessionsManager);
            // Only the card model is listed for rendering, so the grabber's art is not in it.
            Add<CardNetworkSync>(card, "renderGameObjects", new[] { model });
            Add<HandSwitcher>(card, "jointHolder", jointHolder.transform,
                "magicWand", Child(card, "MagicWand").transform, "handMask", Child(card, "HandMask").transform);
            if (isLocal)
            {
                // The limits are squared: a maxDistanceSqr of 0.01 is a 0.1 distance, and a
                // minTotalPathLengthSqr of 0.02 is a path of about 0.14, checked every 0.5
                // seconds.
                Add<ShakeChecker>(card, "checkInterval", 0.5f, "maxDistanceSqr", 0.01f, "maxDeviceAcceleration", 0.5f,
                    "minTotalPathLengthSqr", 0.02f, "impulseMagnitude", 1f, "torqueMagnitude", 1f);
            }
            return playerCard;
        }
    }
}
