using System.Collections.Generic;
using Rendavio.Online;
using Rendavio.Online.Guild;
using Rendavio.Online.OMS;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    /// <summary>
    /// Chat tab of the player's guild: a typed line is posted to the guild chat room and shown
    /// once the server has taken it; while the tab is shown the room is read, and each chat line
    /// a member posts to it is shown too.
    /// </summary>
    [RequireComponent(typeof(GuildDefaultPage))]
    public sealed class GuildChatMenu : GuildPlayerClanBaseMenu
    {
        [SerializeField] private InputField m_messageInputField;
        [SerializeField] private GameObject m_scrollViewContent;
        [SerializeField] private GameObject m_chatLineTemplate;

        private readonly List<string> m_lines = new List<string>();
        // The messages listed, by sender and time: a line sent from here comes back through the room.
        private readonly HashSet<string> m_listed = new HashSet<string>();
        private LongPollingBucketUpdater m_chatroom;

        public void Start()
        {
            gameObject.GetComponent<GuildDefaultPage>().GuildSeasonHeader.CurrentPage = GuildSeasonHeader.CurrentPageType.Chat;
        }

        public override void OnEnable()
        {
            base.OnEnable();
            m_chatroom = m_guild.CreateChatroomUpdater();
            if (m_chatroom != null)
            {
                m_chatroom.Received += OnMessagesReceived;
            }
        }

        public override void OnDisable()
        {
            if (m_chatroom != null)
            {
                m_chatroom.Dispose();
                m_chatroom = null;
            }
            base.OnDisable();
        }

        private void OnMessagesReceived(GameSessionBucketData[] entries)
        {
            foreach (GameSessionBucketData entry in entries)
            {
                AddLine(JSON.Parse(entry["data"].Value));
            }
            ContentUpdated();
        }

        /// <summary>
        /// A chat message becomes "Name: text", once; the room's other messages (a member
        /// entering, say) are not chat lines.
        /// </summary>
        private void AddLine(JSONNode message)
        {
            if (message["MessageType"].Value == "Chat" && m_listed.Add(message["ProfileId"].Value + "@" + message["Timestamp"].Value))
            {
                m_lines.Add(string.Format("{0}: {1}", message["PlayerName"].Value, message["Content"].Value));
            }
        }

        /// <summary>
        /// An empty line is not sent. The field is cleared at once; the line appears as
        /// "Name: text" when the post succeeds.
        /// </summary>
        public void OnSendButtonClicked()
        {
            string text = m_messageInputField.text;
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            m_messageInputField.text = string.Empty;

            GuildService service = OnlineMainProcess.GuildService;
            JSONClass message = service.NewChatMessage("Chat", null, text);
            AsyncValue<JSONNode> res = service.SendChatMessage(message, m_guild.GuildId);
            res.MainThreadThen += () =>
            {
                AddLine(message);
                ContentUpdated();
            };
        }

        public override void RefreshUi()
        {
            base.RefreshUi();

            m_scrollViewContent.transform.DestroyChildren();
            foreach (string line in m_lines)
            {
                GameObject row = InstantiateInGameObject(m_scrollViewContent, m_chatLineTemplate);
                row.GetComponentInChildren<Text>().text = line;
                row.SetActive(true);
            }
        }
    }
}
