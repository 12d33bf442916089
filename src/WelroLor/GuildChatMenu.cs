using System.Collections.Generic;
using Rendavio.Online;
using Rendavio.Online.Guild;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    /// <summary>
    /// Chat tab of the player's guild: a typed line is posted to the guild chat room and shown
    /// once the server has taken it.
    /// </summary>
    [RequireComponent(typeof(GuildDefaultPage))]
    public sealed class GuildChatMenu : GuildPlayerClanBaseMenu
    {
        [SerializeField] private InputField m_messageInputField;
        [SerializeField] private GameObject m_scrollViewContent;
        [SerializeField] private GameObject m_chatLineTemplate;

        private readonly List<string> m_lines = new List<string>();

        public void Start()
        {
            gameObject.GetComponent<GuildDefaultPage>().GuildSeasonHeader.CurrentPage = GuildSeasonHeader.CurrentPageType.Chat;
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
                m_lines.Add(string.Format("{0}: {1}", message["PlayerName"].Value, text));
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
