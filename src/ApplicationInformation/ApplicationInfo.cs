namespace ZalnoVex.AnalysisApplication.ApplicationInformation
{
    /// <summary>
    /// Facts about the application that its assembly states.
    /// </summary>
    public class ApplicationInfo
    {
        #region Constructors
        public ApplicationInfo(string company, string version, int defaultLoopingSpeed)
        {
            this.Company = company;
            this.Version = version;
            this.DefaultLoopingSpeed = defaultLoopingSpeed;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// The maker of the application.
        /// </summary>
        public string Company { get; private set; }

        /// <summary>
        /// The application's version.
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// Frames per second of the play loop.
        /// </summary>
        public int DefaultLoopingSpeed { get; private set; }
        #endregion Properties
    }
}
