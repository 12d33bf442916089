/*
 * Message box messages expose a settable mailbox list item owner along with SetHeader and Read
 * calls. A second enum lists five guild invitation, application and ban kinds.
 */
using UnityEngine;
using SimpleJSON;
using Rendavio.Online;
using WelroLor;
using Rendavio;

namespace WelroLor.MessageBox
{
    public interface IMessageBoxMessage
    {
        GuildPlayerMailboxListItem Owner { get; set; }

        void SetHeader();

        void Read();
    }

    public enum PlayerGuildManagmentMessageBoxMessageType
    {
        PlayerGuildInvitation,
        PlayerGuildApplication,
        GuildManagmentInvitation,
        GuildManagmentApplication,
        GuildManagmentBan,
    }
}
