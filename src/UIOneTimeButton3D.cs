/*
 * A button that clicks once per activation. InvokeWithDelay clears Active before the base click
 * runs; after that, Update sinks the mesh to pressedPosition and contact is ignored until Active
 * is set true again. Active starts false, so the button begins sunk.
 */
using System.Collections;
using UnityEngine;

public class UIOneTimeButton3D : UIButton3D
{
    protected Vector3 pressedPosition;

    protected override float MAX_MOTION
    {
        get
        {
            return -0.04f;
        }
    }

    public bool Active
    {
        get; set;
    }

    protected override void Awake()
    {
        base.Awake();
        pressedPosition = defaultPosition;
        // Example: a default y of 0 gives -0.04; the base disabledPosition also uses this
        // override.
        pressedPosition.y = defaultPosition.y + MAX_MOTION;
    }

    protected override void Update()
    {
        if (Active && !inContact)
        {
            buttonMesh.transform.localPosition = Vector3.MoveTowards(buttonMesh.transform.localPosition, defaultPosition, COMEBACK_SPEED * Time.deltaTime);
        }
        else if (!Active)
        {
            buttonMesh.transform.localPosition = Vector3.MoveTowards(buttonMesh.transform.localPosition, pressedPosition, COMEBACK_SPEED * 1.2f * Time.deltaTime);
        }
    }

    protected override void OnCardContactStay(Collider card)
    {
        if (!Active)
        {
            return;
        }
        base.OnCardContactStay(card);
    }

    protected override IEnumerator InvokeWithDelay()
    {
        Active = false;
        yield return base.InvokeWithDelay();
    }
}
