namespace ZalnoVex.AnalysisApplication.Localization
{
    /// <summary>
    /// A text given by its <see cref="NlsId"/>; it is looked up each time it is shown.
    /// </summary>
    public class LocalizedString
    {
        #region Constructors
        public LocalizedString(NlsId id)
        {
            this.Id = id;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// The id of the text.
        /// </summary>
        public NlsId Id { get; private set; }
        #endregion Properties

        #region Methods
        public override string ToString()
        {
            return this.Id.GetTranslation();
        }
        #endregion Methods
    }
}
