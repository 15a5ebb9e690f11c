using System;

/// <summary>Provides data for events concerning a <see cref="Timer"/>.</summary>
public class TimerEventArgs : EventArgs
{
    #region Constructors
    /// <summary>
    /// Leaves Timer null until it is assigned.
    /// </summary>
    public TimerEventArgs() { }
    public TimerEventArgs(Timer timer)
    {
        Timer = timer;
    }
    #endregion Constructors

    #region Properties
    public Timer Timer { get; set; }
    #endregion Properties
}
