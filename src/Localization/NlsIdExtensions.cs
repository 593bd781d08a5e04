using System.Resources;

namespace ZalnoVex.AnalysisApplication.Localization
{
    /// <summary>
    /// Looks up the text of an <see cref="NlsId"/>.
    /// </summary>
    public static class NlsIdExtensions
    {
        #region Fields
        private static readonly ResourceManager m_ResourceManager =
            new ResourceManager("ZalnoVex.AnalysisApplication.Localization.Strings", typeof(NlsId).Assembly);
        #endregion Fields

        #region Methods
        /// <summary>
        /// The text of the id from the English resources, keyed by the id's name.
        /// </summary>
        public static string GetTranslation(this NlsId id)
        {
            return m_ResourceManager.GetString(id.ToString());
        }
        #endregion Methods
    }
}
