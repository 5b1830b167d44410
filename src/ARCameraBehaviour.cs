/*
 * Moves the child Vuforia background plane onto layer 25 once, at startup.
 */
using UnityEngine;
using Vuforia;
using UnityEngine.Rendering;

public class ARCameraBehaviour : MonoBehaviour {

	void Start () {
		var renderer = GetComponentInChildren<BackgroundPlaneBehaviour>();
		renderer.gameObject.layer = 25;
    }
}
