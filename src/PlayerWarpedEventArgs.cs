/*
 * Describes a player warping straight back to an earlier hurdle, together with the relief applied
 * and the target section, given by object or by index.
 */
using System;

/// <summary>Provides data for events wherein a player warps directly to a previous hurdle.</summary>
public class PlayerWarpedEventArgs : EventArgs
{
    #region Constructors
    /// <summary>
    /// Reads GameName from the avatar and SectionIndex from the section, so both must be non-null.
    /// </summary>
    public PlayerWarpedEventArgs(Avatar avatar, RegressionRelief relief, CourseSection section)
    {
        GameName = avatar.GameName;
        Avatar = avatar;
        Relief = relief;
        SectionIndex = section.SectionIndex;
        Section = section;
    }
    
    /// <summary>
    /// Only the index is known here, so Section stays null and handlers must null-check it.
    /// </summary>
    public PlayerWarpedEventArgs(Avatar avatar, RegressionRelief relief, int sectionIndex)
    {
        GameName = avatar.GameName;
        Avatar = avatar;
        Relief = relief;
        SectionIndex = sectionIndex;
        Section = null;
    }
    #endregion Constructors

    #region Properties
    public string GameName { get; set; }
    public Avatar Avatar { get; set; }
    public RegressionRelief Relief { get; set; }
    public int SectionIndex { get; set; }
    public CourseSection Section { get; set; }
    #endregion Properties
}
