namespace Valdaro
{
    /// <summary>
    /// The state a pane asks its window for: Expanded tears it off into a window of its own,
    /// Contracted embeds it again (or rolls a sub-cue window up).
    /// </summary>
    public enum WindowRequestedState
    {
        Expanded,
        Contracted
    }
}
