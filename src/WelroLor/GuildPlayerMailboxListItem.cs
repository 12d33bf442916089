using UnityEngine;
using WelroLor.MessageBox;

namespace WelroLor
{
    /// <summary>
    /// One row of the player's guild mailbox. The message it shows takes the row as its Owner, so
    /// the message can write its header into it; clicking the row reads the message.
    /// </summary>
    public sealed class GuildPlayerMailboxListItem : MonoBehaviour
    {
        private IMessageBoxMessage m_message;

        public IMessageBoxMessage Message
        {
            get { return m_message; }
            set
            {
                m_message = value;
                m_message.Owner = this;
                m_message.SetHeader();
            }
        }

        public void OnButtonClicked()
        {
            m_message.Read();
        }
    }
}
