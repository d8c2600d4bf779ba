namespace DalsaZo.Licensing
{
    /// <summary>
    /// The corner of the frame where a branding's logo is placed.
    /// </summary>
    public enum BrandingCornerLocation
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}
