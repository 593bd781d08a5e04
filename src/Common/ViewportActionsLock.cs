namespace ZalnoVex.AnalysisApplication.Common
{
    /// <summary>
    /// Which actions a viewport canvas refuses.
    /// </summary>
    public enum ViewportActionsLock
    {
        /// <summary>
        /// Every action is allowed.
        /// </summary>
        None,
        /// <summary>
        /// Pan, zoom, rotation and the context menu are locked.
        /// </summary>
        PanZoomRotateContextMenu,
        /// <summary>
        /// Everything but the magnifier is locked.
        /// </summary>
        AllExceptMagnifier,
        /// <summary>
        /// Annotations stay, but no drawing can start.
        /// </summary>
        AnnotationDisallowingDrawing
    }
}
