namespace ZalnoVex.AnalysisApplication.UISnapshotTools
{
    /// <summary>
    /// A request for a snapshot and what is done with it.
    /// </summary>
    public enum SnapshotMode
    {
        /// <summary>
        /// No snapshot is asked for.
        /// </summary>
        None,
        /// <summary>
        /// A live snapshot of the canvas, handed to the listeners only.
        /// </summary>
        CanvasOnly,
        /// <summary>
        /// A live snapshot of the canvas with what is drawn on it, handed to the listeners only.
        /// </summary>
        SnapshotWithCanvasOnly,
        /// <summary>
        /// The snapshot is added to the report.
        /// </summary>
        AddSnapshotToReport,
        /// <summary>
        /// The snapshot is saved as a PNG file in the default folder.
        /// </summary>
        SaveSnapshotToFileDefaultLocation,
        /// <summary>
        /// The snapshot is saved as a PNG file the user chooses.
        /// </summary>
        SaveSnapshotAsDialog
    }
}
