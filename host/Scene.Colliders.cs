using UnityEngine;

namespace Host
{
    /// <summary>
    /// The colliders that give sound and vibration when phones and cards meet: the phone itself
    /// (CameraCollider) and the thresh in front of its camera, this phone's whole card and grabber,
    /// the partner's cards and the partner's phone ("PhoneSync").
    /// </summary>
    public partial class Scene
    {
        private static readonly Vector3 WHOLE_CARD_SIZE = new Vector3(0.09f, 0.004f, 0.055f);

        /// <summary>The whole card lies above its magnet, clear of the grabber's collider.</summary>
        private static readonly Vector3 WHOLE_CARD_OFFSET = new Vector3(0f, 0.05f, 0f);

        /// <summary>
        /// Comes after the cards, the camera and the prefabs are built.
        /// </summary>
        private void BuildColliders()
        {
            var cameraObject = Root("ARCamera");
            var phone = Child(cameraObject, "PhoneCollider");
            Box(phone, new Vector3(0.16f, 0.08f, 0.01f));
            phone.AddComponent<Rigidbody>().isKinematic = true;
            phone.AddComponent<CameraCollider>();

            var thresh = Child(cameraObject, "CameraThresh", new Vector3(0f, 0f, 0.07f));
            Box(thresh, new Vector3(0.2f, 0.12f, 0.12f), true);
            thresh.AddComponent<Rigidbody>().isKinematic = true;
            thresh.AddComponent<CameraThreshCollider>();

            // This phone's card: the whole card hides with its model when the marker is lost.
            var wholeCard = Child(Model(localCard.gameObject), "WholeCardCollider", WHOLE_CARD_OFFSET);
            wholeCard.tag = "PlayerWholeCard";
            Box(wholeCard, WHOLE_CARD_SIZE, true);
            wholeCard.AddComponent<LocalCardCollider>();
            Get<Collider>(localCard.GetComponent<PlayerCardComponents>(), "grabberCollider").gameObject.AddComponent<LocalCardGrabberCollider>();

            RemoteCardColliders(Root("RemotePlayerCard"));
            RemoteCardColliders(Root("RemoteSparePlayerCard"));

            // Every phone in the room has a "PhoneSync"; the partner's copy is the remote phone.
            var phoneSync = Resources.Load<GameObject>("PhoneSync");
            var remotePhone = Child(phoneSync, "RemotePhoneCollider");
            remotePhone.tag = "RemotePhone";
            Box(remotePhone, new Vector3(0.16f, 0.01f, 0.08f), true);
            remotePhone.AddComponent<Rigidbody>().isKinematic = true;
            remotePhone.AddComponent<RemotePhoneCollider>();
        }

        /// <summary>
        /// A partner's card: its whole card and its grabber, under the model, so they are there only
        /// while the card is shown.
        /// </summary>
        private static void RemoteCardColliders(GameObject card)
        {
            var model = Model(card);
            var wholeCard = Child(model, "WholeCardCollider", WHOLE_CARD_OFFSET);
            wholeCard.tag = "RemoteWholeCard";
            Box(wholeCard, WHOLE_CARD_SIZE, true);
            wholeCard.AddComponent<Rigidbody>().isKinematic = true;

            var grabber = Child(model, "GrabberCollider");
            grabber.tag = "RemoteCard";
            Box(grabber, ONE * 0.04f, true);
            grabber.AddComponent<Rigidbody>().isKinematic = true;
        }

        /// <summary>
        /// The card's model: what CardNetworkSync shows and hides with the card.
        /// </summary>
        private static GameObject Model(GameObject card)
        {
            return Get<GameObject[]>(card.GetComponent<CardNetworkSync>(), "renderGameObjects")[0];
        }
    }
}
