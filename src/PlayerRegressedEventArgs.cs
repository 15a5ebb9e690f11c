/*
 * Describes a player falling back to an earlier hurdle: whether the mercy limit was hit, the
 * triggers required, and the section, identified by object or by index.
 */
using System;

/// <summary>Provides data for events wherein a player falls back to an earlier hurdle.</summary>
public class PlayerRegressedEventArgs : EventArgs
{
    #region Constructors
    /// <summary>
    /// GameName comes from the avatar and SectionIndex from the section, so passing null for either
    /// throws.
    /// </summary>
    public PlayerRegressedEventArgs(Avatar avatar, bool mercyLimitReached, int triggersRequired, CourseSection section)
    {
        GameName = avatar.GameName;
        Avatar = avatar;
        MercyLimitReached = mercyLimitReached;
        TriggersRequired = triggersRequired;
        SectionIndex = section.SectionIndex;
        Section = section;
    }
    
    /// <summary>
    /// Section is left null here, so code that needs the section object must check for null and
    /// fall back on SectionIndex.
    /// </summary>
    public PlayerRegressedEventArgs(Avatar avatar, bool mercyLimitReached, int triggersRequired, int sectionIndex)
    {
        GameName = avatar.GameName;
        Avatar = avatar;
        MercyLimitReached = mercyLimitReached;
        TriggersRequired = triggersRequired;
        SectionIndex = sectionIndex;
        Section = null;
    }
    #endregion Constructors

    #region Properties
    public string GameName { get; set; }
    public Avatar Avatar { get; set; }
    public bool MercyLimitReached { get; set; }
    public int TriggersRequired { get; set; }
    public int SectionIndex { get; set; }
    public CourseSection Section { get; set; }
    #endregion Properties
}
