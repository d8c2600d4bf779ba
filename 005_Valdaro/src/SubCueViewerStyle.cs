namespace Valdaro
{
    /// <summary>
    /// How a sub-cue viewer lays out its sub-cues.
    /// </summary>
    public enum SubCueViewerStyle
    {
        Horizontal
    }
}
