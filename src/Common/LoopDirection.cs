namespace ZalnoVex.AnalysisApplication.Common
{
    /// <summary>
    /// The axis the play loop steps along.
    /// </summary>
    public enum LoopDirection
    {
        /// <summary>
        /// Over the phases of the slice shown.
        /// </summary>
        TimeFrames,
        /// <summary>
        /// Over the slices at the phase shown.
        /// </summary>
        SpaceFrames
    }
}
