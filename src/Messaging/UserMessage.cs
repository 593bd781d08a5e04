using ZalnoVex.AnalysisApplication.Localization;

namespace ZalnoVex.AnalysisApplication.Messaging
{
    /// <summary>
    /// A message for the user: the text of an <see cref="NlsId"/>, filled with its arguments.
    /// </summary>
    public class UserMessage
    {
        #region Constructors
        /// <param name="id">The text of the message.</param>
        /// <param name="arguments">The values put into the text's {0}, {1}, ... places.</param>
        public UserMessage(NlsId id, params object[] arguments)
        {
            this.Id = id;
            this.Arguments = arguments;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// The id of the message's text.
        /// </summary>
        public NlsId Id { get; private set; }

        /// <summary>
        /// The values put into the text.
        /// </summary>
        public object[] Arguments { get; private set; }

        /// <summary>
        /// The text shown to the user.
        /// </summary>
        public string Text
        {
            get
            {
                string text = this.Id.GetTranslation();
                return this.Arguments == null || this.Arguments.Length == 0 ? text : string.Format(text, this.Arguments);
            }
        }
        #endregion Properties
    }
}
