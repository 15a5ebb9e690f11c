using System;
using UnityEngine;

/// <summary>Provides data for events wherein a <see cref="ScrollRectSnapper"/> completes scrolling transitions or a <see cref="SnappableMenu"/> completes snapping.</summary>
public class SnappedEventArgs : EventArgs
{
    #region Constructors
    public SnappedEventArgs()
    {
        ContentIndex = 0;
        ContentCount = 0;
    }
    
    public SnappedEventArgs(int contentIndex, int contentCount)
    {
        ContentIndex = contentIndex;
        ContentCount = contentCount;
    }
    #endregion Constructors

    #region Properties
    public int ContentIndex { get; set; }
    public int ContentCount { get; set; }
    public bool ContentIsFirst { get { return ContentIndex == 0; } }
    /// <summary>
    /// Max makes an empty set (count 0) report index 0 as both first and last; with 5 items the
    /// last index is 4.
    /// </summary>
    public bool ContentIsLast { get { return ContentIndex == Mathf.Max(0, ContentCount-1); } }
    #endregion Properties
}
