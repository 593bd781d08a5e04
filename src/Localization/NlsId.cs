/*
 * NlsIdExtensions.GetTranslation looks each member up by its name through ToString, so it is the
 * member names, not their numeric values, that must match the resource keys. If a member is
 * renamed without renaming its resource entry, ResourceManager.GetString returns null for that
 * text.
 */
namespace ZalnoVex.AnalysisApplication.Localization
{
    /// <summary>
    /// The ids of the texts the program shows; each is the key of its English text in
    /// Strings.resx.
    /// </summary>
    public enum NlsId
    {
        /// <summary>
        /// Members take the values 0, 1, 2 and so on in declaration order. Because lookups go by
        /// name, inserting or reordering members changes no shown text, although it does change the
        /// numbers any stored value would map to.
        /// </summary>
        ContrastBrightness,
        Viewing_ConfirmContinueLoading,
        Viewing_OneImagesButton,
        Viewing_TwoImagesButton,
        Viewing_FourImagesButton,
        ApplicationLoadingImageSetsFileSubtitle,
        ViewportControls_LoopOverSliceDisabled,
        ViewportControls_LoopOverSliceEnabled,
        ViewportControls_LoopOverTimeDisabled,
        ViewportControls_LoopOverTimeEnabled,
        ApplicationLoopSpeedNotFound,
        Application_ImageSetNotLoaded,
        MainWindow_Title,
        MainWindow_ImageSets,
        MainWindow_Navigator,
        MainWindow_Report,
        ContextMenu_AddSnapshotToReport,
        ContextMenu_SaveSnapshotToDefaultLocation,
        ContextMenu_SaveSnapshotAs,
        ContextMenu_FixedOverlayShowOrHide,
        ContextMenu_RelativeOverlayShowOrHide,
        ContextMenu_LockOverlaysOnOrOff,
        ContextMenu_ZoomIn,
        ContextMenu_ZoomOut,
        ContextMenu_DefaultZoom,
        ContextMenu_ShowContrastBrightnessWindow,
        ContextMenu_DefaultContrastBrightness,
        ContextMenu_MagnifyingGlassShowOrHide,
        ContextMenu_ClearViewport,
        ViewportControls_PreviousPhase,
        ViewportControls_NextPhase,
        ViewportControls_PreviousSlice,
        ViewportControls_NextSlice,
        ViewportControls_ChangeLoopDirection,
        ViewportControls_Phase,
        ViewportControls_Slice,
        Viewport_MissingImage,
        ContrastBrightness_Brightness,
        ContrastBrightness_Contrast,
        ContrastBrightness_Default
    }
}
