namespace WELRINEX.Camera
{
    /// <summary>
    /// [<see cref="ResizeType"/>]
    /// The side of a picture compared with the maximum side when resizing.
    /// </summary>
    public enum ResizeType
    {
        /// <summary>
        /// The longer side.
        /// </summary>
        Both,
        /// <summary>
        /// The height.
        /// </summary>
        Height,
        /// <summary>
        /// The width.
        /// </summary>
        Width
    }
}
