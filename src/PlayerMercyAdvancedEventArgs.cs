using System;

/// <summary>Provides data for events wherein a player progresses up to but not beyond a hurdle due to mercy limits.</summary>
public class PlayerMercyAdvancedEventArgs : EventArgs
{
    #region Constructors
    public PlayerMercyAdvancedEventArgs(Avatar avatar, CourseSection section)
    {
        // Reads avatar.GameName and section.SectionIndex, so neither avatar nor section may be
        // null.
        GameName = avatar.GameName;
        Avatar = avatar;
        SectionIndex = section.SectionIndex;
        Section = section;
    }
    
    public PlayerMercyAdvancedEventArgs(Avatar avatar, int sectionIndex)
    {
        // Section stays null on this overload, so handlers must not assume it is set.
        GameName = avatar.GameName;
        Avatar = avatar;
        SectionIndex = sectionIndex;
        Section = null;
    }
    #endregion Constructors

    #region Properties
    public string GameName { get; set; }
    public Avatar Avatar { get; set; }
    public int SectionIndex { get; set; }
    public CourseSection Section { get; set; }
    #endregion Properties
}
