/*
 * Swaps in the book animator and book holder through Init, then waits three seconds before each
 * first-time reveal starts the base animation.
 */
using System.Collections;
using UnityEngine;

public class BookRevealer : BoardRevealer
{
    private Transform bookCoverHolder;

    public void Init(RuntimeAnimatorController bookAnimator, Transform bookHolder)
    {
        bookCoverHolder = bookHolder;
        bookCoverHolder.parent = transform;
        animator.runtimeAnimatorController = bookAnimator;
    }

    protected override void PlayReveal()
    {
        StartCoroutine(WaitAndReveal());
    }

    private IEnumerator WaitAndReveal()
    {
        yield return new WaitForSeconds(3f);
        base.PlayReveal();
    }
}
