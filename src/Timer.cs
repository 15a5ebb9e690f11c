/*
 * A stopwatch or countdown driven by a TimeProvider. While it is ticking, Tick is subscribed to
 * the provider's Elapsed event and adds each frame's delta to ElapsedTime. With a Duration, the
 * timer stops itself and raises Stopped once Progress reaches 1; without one, it runs until it is
 * paused or stopped. Each method checks IsTicking before adding or removing the handler, so Tick
 * stays subscribed only while the timer ticks. New timers start paused.
 */
using System;

public class Timer
{
	private TimeProvider time;

	public Timer(TimeProvider provider, float? duration = null, float elapsedTime = 0f)
    {
		// ElapsedTime may equal Duration but not exceed it; StartOver does no such check.
		if (duration != null && elapsedTime > (float)duration)
		{
			throw new ArgumentOutOfRangeException("elapsedTime", "A timer may not be started with more elapsed time than the duration allows.");
		}

        this.Duration = duration;
        this.ElapsedTime = elapsedTime;
		// A constructed timer does nothing until Start or StartOver.
		this.IsPaused = true;

		this.time = provider;
    }

    public event EventHandler Started;
    public event EventHandler<AmountEventArgs> Ticked;
    public event EventHandler Stopped;

    public bool IsStopped { get; protected set; }
    public bool IsPaused { get; protected set; }
    public bool IsTicking { get { return !this.IsPaused && !this.IsStopped; } }
    /// <summary>
    /// ElapsedTime 1.5 of Duration 3 gives 0.5; beyond the duration it stays 1; no Duration gives
    /// null.
    /// </summary>
    public float? Progress { get { return this.Duration != null ? FloatExtensions.Clamp(this.ElapsedTime / (float)this.Duration, 0f, 1f) : (float?)null; } }
    public float ElapsedTime { get; protected set; }
    public float? Duration { get; protected set; }

    public static Timer StartNew(TimeProvider provider, float? duration = null, float elapsedTime = 0f)
    {
		Timer timer = new Timer(provider, duration, elapsedTime);
		timer.Start();

		return timer;
    }

    public void Start()
    {
        if (!this.IsTicking)
        {
            this.time.Elapsed += this.Tick;
        }

        // A stopped timer ticks again as well, from its elapsed time (one that ran out stops again
        // on its next tick), so IsTicking tells that Pause, Stop and Reset must unsubscribe it.
        this.IsStopped = false;
        this.IsPaused = false;

        this.OnStarted(EventArgs.Empty);
    }

    public void Pause()
    {
		if (this.IsTicking)
		{
			this.time.Elapsed -= this.Tick;
		}

        this.IsPaused = true;
    }

    public void Stop()
    {
        if (this.IsTicking)
        {
			this.time.Elapsed -= this.Tick;
		}

        this.IsStopped = true;

        // Raises Stopped on every call, even on a timer that is already stopped.
        this.OnStopped(EventArgs.Empty);
    }

	public void Reset()
	{
        if (this.IsTicking)
        {
			this.time.Elapsed -= this.Tick;
        }

		// Unlike Stop, Reset zeroes the time, leaves the timer paused and raises no event.
		this.ElapsedTime = 0f;
		this.IsStopped = false;
		this.IsPaused = true;
	}

	public void Reset(float? duration)
	{
        if (this.IsTicking)
        {
			this.time.Elapsed -= this.Tick;
        }

		// Also replaces Duration; null turns the timer into an open-ended stopwatch.
		this.Duration = duration;
		this.ElapsedTime = 0f;
		this.IsStopped = false;
		this.IsPaused = true;
	}

	/// <summary>
	/// Resumes from the given elapsed time and raises Started, whatever the previous state.
	/// </summary>
	public void StartOver(float elapsedTime = 0f)
	{
		if (!this.IsTicking)
		{
			this.time.Elapsed += this.Tick;
		}

		this.ElapsedTime = elapsedTime;
		this.IsStopped = false;
		this.IsPaused = false;

		this.OnStarted(EventArgs.Empty);
	}

	public void Clear()
    {
        if (this.IsTicking)
        {
			this.time.Elapsed -= this.Tick;
        }

        this.IsStopped = true;
        this.IsPaused = false;
        // Drops every subscriber, so a cleared timer notifies no earlier listener if it is started
        // again.
        this.Started = null;
        this.Ticked = null;
        this.Stopped = null;
    }

    private void Tick(object sender, AmountEventArgs e)
    {
        this.ElapsedTime += e.Amount;

        this.OnTicked(e);

        // The exact comparison works because Progress clamps: Duration 3 with 2.98 + 0.05 = 3.03
        // yields exactly 1.
        if (this.Progress == 1f)
        {
			// Removing the handler during the Elapsed invocation is allowed, since the multicast
			// delegate being invoked is an immutable snapshot.
			this.time.Elapsed -= this.Tick;
            this.IsStopped = true;

            this.OnStopped(EventArgs.Empty);
        }
    }

    private void OnStarted(EventArgs e)
    {
        if (this.Started != null)
        {
            this.Started(this, e);
        }
    }

    private void OnTicked(AmountEventArgs e)
    {
        if (this.Ticked != null)
        {
            this.Ticked(this, e);
        }
    }

    private void OnStopped(EventArgs e)
    {
        if (this.Stopped != null)
        {
            this.Stopped(this, e);
        }
    }
}
