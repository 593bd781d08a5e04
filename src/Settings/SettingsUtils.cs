namespace ZalnoVex.AnalysisApplication.Settings
{
    /// <summary>
    /// Holds the one <see cref="Settings.UserSettings"/> instance of the application.
    /// </summary>
    public static class SettingsUtils
    {
        #region Properties
        /// <summary>
        /// The user's settings.
        /// </summary>
        public static UserSettings UserSettings { get; } = new UserSettings();
        #endregion Properties
    }
}
