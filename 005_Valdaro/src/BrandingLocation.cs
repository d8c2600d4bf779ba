namespace Valdaro
{
    /// <summary>
    /// The sides of the application page that carry the branding border.
    /// </summary>
    public enum BrandingLocation
    {
        Top,
        Bottom,
        Left,
        Right,
        TopAndBottom,
        LeftAndRight,
        AllSides
    }
}
