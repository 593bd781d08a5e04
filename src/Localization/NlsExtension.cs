using System;
using System.Windows.Markup;

namespace ZalnoVex.AnalysisApplication.Localization
{
    /// <summary>
    /// The text of an <see cref="NlsId"/> in XAML: <c>{loc:Nls MainWindow_Title}</c>.
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class NlsExtension : MarkupExtension
    {
        #region Constructors
        public NlsExtension(NlsId id)
        {
            this.Id = id;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// The id of the text.
        /// </summary>
        [ConstructorArgument("id")]
        public NlsId Id { get; set; }
        #endregion Properties

        #region Methods
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this.Id.GetTranslation();
        }
        #endregion Methods
    }
}
