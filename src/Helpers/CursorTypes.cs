namespace ZalnoVex.AnalysisApplication.Helpers
{
    /// <summary>
    /// The cursors the viewports show.
    /// </summary>
    public enum CursorTypes
    {
        /// <summary>
        /// The system's own cursor.
        /// </summary>
        SystemArrow,
        /// <summary>
        /// The pointer is where a drag pans the image.
        /// </summary>
        Pan,
        /// <summary>
        /// The image is being panned.
        /// </summary>
        Grab,
        /// <summary>
        /// Contrast and brightness are being adjusted.
        /// </summary>
        Adjust
    }
}
