using System.Collections.Generic;
using System.Windows;
using ZalnoVex.AnalysisApplication.Localization;

namespace ZalnoVex.AnalysisApplication.Messaging
{
    /// <summary>
    /// Shows messages to the user in message boxes. Messages raised while work is under way are
    /// queued and shown together when it ends.
    /// </summary>
    public static class MessageManager
    {
        #region Fields
        private static readonly List<UserMessage> m_PendingMessages = new List<UserMessage>();
        #endregion Fields

        #region Methods
        /// <summary>
        /// Asks the question of <paramref name="id"/> with Yes and No.
        /// </summary>
        /// <returns>True when the user answers Yes.</returns>
        public static bool Confirm(NlsId id)
        {
            return MessageBox.Show(id.GetTranslation(), Application.Current?.MainWindow?.Title ?? string.Empty,
                                   MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Queues a message unless one with the same text is pending; <see cref="ShowPendingMessages"/>
        /// shows it.
        /// </summary>
        public static void AddMessage(UserMessage message)
        {
            lock (m_PendingMessages)
            {
                if (!m_PendingMessages.Exists(pending => pending.Text == message.Text))
                {
                    m_PendingMessages.Add(message);
                }
            }
        }

        /// <summary>
        /// Shows the queued messages, one box each, and empties the queue.
        /// </summary>
        public static void ShowPendingMessages()
        {
            List<UserMessage> messages;
            lock (m_PendingMessages)
            {
                messages = new List<UserMessage>(m_PendingMessages);
                m_PendingMessages.Clear();
            }

            foreach (UserMessage message in messages)
            {
                MessageBox.Show(message.Text, Application.Current?.MainWindow?.Title ?? string.Empty,
                                MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        #endregion Methods
    }
}
