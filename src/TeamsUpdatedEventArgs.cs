using System;
using System.Collections.Generic;

/// <summary>Provides data for events wherein the composition of one or more teams changes.</summary>
public class TeamsUpdatedEventArgs : EventArgs
{
    #region Constructors
    public TeamsUpdatedEventArgs(Dictionary<string, List<string>> gameNameByTeamName, int teamCapacity)
    {
        // this. is required because the properties share the parameter names; the dictionary
        // reference is kept, not copied.
        this.gameNameByTeamName = gameNameByTeamName;
        this.teamCapacity = teamCapacity;
    }
    #endregion Constructors

    #region Properties
    public Dictionary<string, List<string>> gameNameByTeamName { get; set; }
    public int teamCapacity { get; set; }
    #endregion Properties
}
