/*
 * Reports a player's progress toward an objective as triggers completed against triggers required,
 * plus the section, given either as an object or only by its index. GameName is read from the
 * avatar at construction and is not refreshed afterward.
 */
using System;

/// <summary>Provides data for events wherein a player progresses to a new objective.</summary>
public class PlayerProgressedEventArgs : EventArgs
{
    #region Constructors
    /// <summary>
    /// Reads GameName from the avatar and SectionIndex from the section, so a null avatar or a null
    /// section throws here.
    /// </summary>
    public PlayerProgressedEventArgs(Avatar avatar, int triggersCompleted, int triggersRequired, CourseSection section)
    {
        GameName = avatar.GameName;
        Avatar = avatar;
        TriggersCompleted = triggersCompleted;
        TriggersRequired = triggersRequired;
        SectionIndex = section.SectionIndex;
        Section = section;
    }
    
    /// <summary>
    /// Use this when only the index is known. Section stays null, so handlers must null-check it.
    /// </summary>
    public PlayerProgressedEventArgs(Avatar avatar, int triggersCompleted, int triggersRequired, int sectionIndex)
    {
        GameName = avatar.GameName;
        Avatar = avatar;
        TriggersCompleted = triggersCompleted;
        TriggersRequired = triggersRequired;
        SectionIndex = sectionIndex;
        Section = null;
    }
    #endregion Constructors

    #region Properties
    public string GameName { get; set; }
    public Avatar Avatar { get; set; }
    public int TriggersCompleted { get; set; }
    public int TriggersRequired { get; set; }
    /// <summary>
    /// Derived on each read. For example, 2 of 3 gives false and 3 of 3 gives true, and a required
    /// count of 0 or less is true at once.
    /// </summary>
    public bool PlayerCompletedTriggers { get { return TriggersCompleted >= TriggersRequired; } }
    public int SectionIndex { get; set; }
    public CourseSection Section { get; set; }
    #endregion Properties
}
