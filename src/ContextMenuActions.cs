namespace ZalnoVex.AnalysisApplication.Viewing
{
    /// <summary>
    /// The actions that are supported in the context menu for viewports in the ChameleonViewport library. 
    /// </summary>
    public enum ContextMenuActions
    {
        /// <summary>
        /// Add a text annotation
        /// </summary>
        AddTextAnnotation,
        /// <summary>
        /// Add a snapshot related to the viewport to a report
        /// </summary>
        AddSnapshotToReport,
        /// <summary>
        /// Save a snapshot of the viewport to a default location
        /// </summary>
        SaveSnapshotToDefaultLocation,
        /// <summary>
        /// Save a snapshot of the viewport to a user-specified location
        /// </summary>
        SaveSnapshotAs,
        /// <summary>
        /// Show/Hide overlays that are fixed to a certain location on the screen.
        /// </summary>
        FixedOverlayShowOrHide,
        /// <summary>
        /// Show/Hide overlays that move relative to the location of an anatomical structure displayed in the viewport.
        /// </summary>
        RelativeOverlayShowOrHide,
        /// <summary>
        /// Lock/Unlock the position of the relative overlays with respect to the anatomical location they are bound to.
        /// </summary>
        LockOverlaysOnOrOff,
        /// <summary>
        /// Zoom in on the displayed image.
        /// </summary>
        ZoomIn,
        /// <summary>
        /// Zoom out on the displayed image.
        /// </summary>
        ZoomOut,
        /// <summary>
        /// Set zoom to the default level.
        /// </summary>
        DefaultZoom,
        /// <summary>
        /// Show the control for adjusting the contrast and brightness of the displayed image.
        /// </summary>
        ShowContrastBrightnessWindow,
        /// <summary>
        /// Resets the contrast and brightness transformation applied to the displayed image to the default LUT.
        /// </summary>
        DefaultContrastBrightness,
        /// <summary>
        /// Shows or hides the magnifying glass.
        /// </summary>
        MagnifyingGlassShowOrHide,
        /// <summary>
        /// Clears the canvas.
        /// </summary>
        ClearViewport
    }
}
