/*
 * Broadcasts each frame's Time.deltaTime to Elapsed subscribers, skipping zero-length frames, such
 * as those with a time scale of 0, so Timers driven by it don't advance then.
 */
using UnityEngine;
using System;

public class TimeProvider : MonoBehaviour
{
    public event EventHandler<AmountEventArgs> Elapsed;

    void Update()
    {
        if (Time.deltaTime != 0f)
        {
            this.OnElapsed(new AmountEventArgs(Time.deltaTime));
        }
    }

    private void OnElapsed(AmountEventArgs e)
    {
        if (this.Elapsed != null)
        {
            this.Elapsed(this, e);
        }   
    }
}
