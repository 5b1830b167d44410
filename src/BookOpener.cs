/*
 * Lets the player turn a book cover by touch once the board revealer's Animator is in its Idle
 * state. Each frame the mesh's Z angle is read and folded into 0..185. While the joint is off,
 * that angle is pushed to the separate physics cover. While it is on, the physics cover's angle
 * drives the mesh, mask, collider and height. Turning the joint on disables the Animator, shows
 * the mask, marks pieces not ready and flags the settings panel in transition; turning it off
 * restores the Animator and both flags.
 */
using UnityEngine;
using Scripts.Extensions;

public class BookOpener : MonoBehaviour
{
	private Animator animator = null;
	private BoxCollider physicsCollider = null;
	private bool isTouched = false;
	private bool isJointEnabled = false;
	private Vector3 meshRotation = Vector3.zero;

	[SerializeField]
	private BookCollider physicsBookcover = null;

	[SerializeField]
	private GameObject mask = null;
	[SerializeField]
	private GameObject collider = null;

	// The magnitude of a force applied on book collisions
	[SerializeField]
	private float forceFactor = 0;

	private void Start()
	{
		this.animator = BoardRevealer.Instance.GetComponent<Animator>();

		this.physicsBookcover.CollisionEvent += OnCollision;
		this.physicsCollider = this.physicsBookcover.GetComponent<BoxCollider>();
	}

	private void Update()
	{
		meshRotation = this.transform.localEulerAngles;
		meshRotation.z = AdjustRotation(meshRotation.z);

		// The physics cover's box moves to a lower centre Y past 90 degrees and a higher one
		// otherwise. It is left alone while touched, so it doesn't shift under a contact.
		if (!isTouched)
		{
			physicsCollider.center = meshRotation.z > 90 ?
				physicsCollider.center.SetY(-0.035f) : physicsCollider.center.SetY(0.045f);
		}

		SyncRotations();
		SetActiveJoint();
	}

	private void OnCollision(bool isCollided)
	{
		isTouched = isCollided;
	}

	private void SyncRotations()
	{
		if (isJointEnabled)
		{
			this.meshRotation = this.meshRotation.SetZ(this.physicsBookcover.transform.localEulerAngles.z);
			this.meshRotation.z = this.AdjustRotation(this.meshRotation.z);
			this.transform.localEulerAngles = this.meshRotation;

			UpdateElements();
		}
		else
		{
			this.physicsBookcover.transform.localEulerAngles = meshRotation;
		}
	}

	private void UpdateElements()
	{
		var bookAngle = this.meshRotation.z;
		if (bookAngle < 90)
		{
			this.collider.SetActive(false);
		}
		else
		{
			this.collider.SetActive(true);
		}

		// Mask scale grows as the angle falls from 90 to 55: at 90 it is (0.15, 0.2), at 72.5 it
		// is (0.575, 0.6), and at 55 or less it is 1.
		float interpolator = Mathf.InverseLerp(90, 55, Mathf.Clamp(bookAngle, 55, 90));
		float scaleX = Mathf.Lerp(0.15f, 1, interpolator);
		float scaleY = Mathf.Lerp(0.2f, 1, interpolator);
		mask.transform.localScale = mask.transform.localScale.SetX(scaleX).SetY(scaleY);

		interpolator = Mathf.InverseLerp(0, 185, bookAngle);
		this.transform.localPosition = this.transform.localPosition.SetY(Mathf.Lerp(0, 0.016f, interpolator));
	}

	private void SetActiveJoint()
	{
		if (isTouched && animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
		{
			if (!isJointEnabled)
			{
				isJointEnabled = true;
				animator.enabled = false;
				mask.SetActive(true);
				Singleton<ChessPiecesHolder>.Instance.PiecesAreReady = false;
				SettingsPanelRotator.InTransition = true;
			}
		}
		else
		{
			// meshRotation.z is clamped to at most 185, so release can only happen in the part of
			// 180..200 that is 185 or below, and only once contact has ended.
			if (isJointEnabled && meshRotation.z.InsideRange(180, 200))
			{
				isJointEnabled = false;
				animator.enabled = true;
				Singleton<ChessPiecesHolder>.Instance.PiecesAreReady = true;
				SettingsPanelRotator.InTransition = false;
			}
		}
	}

	/// <summary>
	/// Examples: -20 becomes 340 and clamps to 185; -5 and 355 become 0; 200 clamps to 185.
	/// </summary>
	private float AdjustRotation(float angle)
	{
		if (angle < -10)
		{
			angle += 360;
		}
		else if (angle < 0 || angle > 350)
		{
			angle = 0;
		}

		return Mathf.Clamp(angle, 0, 185);
	}
}
