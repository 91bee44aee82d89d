/*
 * Turns activation into a repeating Act loop. OnActivate stops any running loop, then starts one
 * coroutine for the chosen type: every frame, every physics step, or every refreshTime seconds;
 * None starts nothing. Each loop rechecks active before each pass and consumes any one-shot delay
 * before calling Act.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class PassiveAbility : Ability
{
    public enum RefreshType { Update, FixedUpdate, TimedDelay, None }
    [Header("Passive")]
    public RefreshType type = RefreshType.Update;
    /// <summary>
    /// Overwritten with the frame or fixed delta in the Update and FixedUpdate modes; only in
    /// TimedDelay does the set value act as the interval.
    /// </summary>
    public float refreshTime;
    [ColorBackground(ColorBackground.ColorType.DebugOnly)]
    public float delay;

    private Coroutine mainCoroutine;

    protected override void OnActivate()
    {
        base.OnActivate();
        // Stopping first keeps repeated activations from running two loops at once.
        StopMainCoroutine();
        switch (type)
        {
            case RefreshType.Update:
                mainCoroutine = StartCoroutine(UpdateCoroutine());
                break;
            case RefreshType.FixedUpdate:
                mainCoroutine = StartCoroutine(FixedUpdateCoroutine());
                break;
            case RefreshType.TimedDelay:
                mainCoroutine = StartCoroutine(TimedCoroutine());
                break;
        }
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
        StopMainCoroutine();
    }

    private void StopMainCoroutine()
    {
        if (mainCoroutine != null)
        {
            StopCoroutine(mainCoroutine);
            mainCoroutine = null;
        }
    }

    private IEnumerator UpdateCoroutine()
    {
        while (active)
        {
            // Yields before the first Act, so Act runs one frame after activation.
            yield return null;
            if (delay != 0)
            {
                yield return Delay();
            }
            refreshTime = Time.deltaTime;
            Act();
        }
    }

    private IEnumerator FixedUpdateCoroutine()
    {
        while (active)
        {
            yield return new WaitForFixedUpdate();
            if (delay != 0)
            {
                yield return Delay();
            }
            refreshTime = Time.fixedDeltaTime;
            Act();
        }
    }

    private IEnumerator TimedCoroutine()
    {
        while (active)
        {
            yield return new WaitForSeconds(refreshTime);
            if (delay != 0)
            {
                yield return Delay();
            }
            Act();
        }
    }

    private IEnumerator Delay()
    {
        if (delay > 0)
        {
            var tempDelay = delay;
            yield return new WaitForSeconds(tempDelay);
            // Subtracts only the waited amount, so the delay runs once and any delay added during
            // the wait is kept for the next pass.
            delay -= tempDelay;
        }
        else if (delay < 0)
        {
            // A negative delay is just cleared.
            delay = 0;
        }
    }
}
