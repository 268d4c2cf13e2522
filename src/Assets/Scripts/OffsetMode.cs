/// <summary>
/// Where a label sits relative to the point it marks.
/// </summary>
public enum OffsetMode
{
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight,
    /// <summary>
    /// LabelHelper.GetOffset gives Up and Down no offset.
    /// </summary>
    Up,
    Down
}
