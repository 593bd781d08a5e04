namespace ZalnoVex.AnalysisApplication.Localization
{
    /// <summary>
    /// The ids of the texts the program shows; each is the key of its English text in
    /// Strings.resx.
    /// </summary>
    public enum NlsId
    {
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
        ApplicationLoopSpeedNotFound
    }
}
