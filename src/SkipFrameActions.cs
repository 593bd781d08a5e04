namespace ZalnoVex.AnalysisApplication.Viewing
{
    /// <summary>
    /// Enum for the possible actions that are provided for skipping between frames
    /// </summary>
    public enum SkipFrameActions
    {
        /// <summary>
        /// Move to the previous frame based on acquisition time.
        /// </summary>
        PreviousFrameInTime,
        /// <summary>
        /// Move to the next frame based on acquisition time.
        /// </summary>
        NextFrameInTime,
        /// <summary>
        /// Move to the most similar frame of the previous spatial frame collection.
        /// </summary>
        PreviousFrameInSpace,
        /// <summary>
        /// Move to the most similar frame of the next spatial frame collection.
        /// </summary>
        NextFrameInSpace
    }
}
