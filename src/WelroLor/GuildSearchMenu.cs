/*
 * Guild search screen. It sends a search to the guild service with the typed name and, while the
 * advanced panel is shown, the chosen application status and country. It then lists each returned
 * clan as a copy of a list-item template. Search results, location picks and Awake only set
 * m_dirty, and Update rebuilds the list on the next frame, so the list is rebuilt from Update and
 * not from the search callback or the location popup. The advanced toggle resizes
 * m_recommandationsPanel so that it and the options panel share a fixed height.
 */
using System;
using System.Linq;
using Rendavio;
using Rendavio.Online;
using Rendavio.Online.Guild;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public sealed class GuildSearchMenu : MonoBehaviour, ILocationSelectionListener
    {
        private string m_countryCode;
        private string m_countryName;

        /// <summary>
        /// Set by every path that changes what the screen should show. Update clears it and
        /// rebuilds once, so several changes in one frame cost one rebuild.
        /// </summary>
        private bool m_dirty;
        private JSONNode m_searchResult;
        private MightyOnlineGuild m_selectedGuild;

        private GameObject m_canvas;
        /// <summary>
        /// Starts true so the Awake assignment of false is a real toggle. The setter adjusts
        /// heights relative to their current values.
        /// </summary>
        private bool m_advancedEnabled = true;

        [SerializeField] private GameObject m_advancedOptionsPanel;
        [SerializeField] private GameObject m_recommandationsPanel;
        [SerializeField] private GameObject m_guildListItem;
        [SerializeField] private GameObject m_scrollViewContent;
        [SerializeField] private Text m_advancedOptionButtonText;
        [SerializeField] private InputField m_locationInputField;
        [SerializeField] private InputField m_guildNameInputField;
        [SerializeField] private Dropdown m_typeDropdown;

        public bool AdvancedEnabled
        {
            get
            {
                return m_advancedEnabled;
            }

            private set
            {
                m_advancedEnabled = value;
                m_advancedOptionsPanel.SetActive(value);
                var recommandLayout = m_recommandationsPanel.GetComponent<LayoutElement>();
                var optionsLayout = m_advancedOptionsPanel.GetComponent<LayoutElement>();
                // The height is shifted by the options panel's height, not set, so each call must
                // flip the value: setting the same value twice shrinks or grows
                // m_recommandationsPanel twice. Example: with options 200 high and recommendations
                // 600 while options are shown, hiding the options gives recommendations 800.
                if (value)
                    recommandLayout.preferredHeight -= optionsLayout.preferredHeight;
                else
                    recommandLayout.preferredHeight += optionsLayout.preferredHeight;
                m_advancedOptionButtonText.text = (value ? "-" : "+");
            }
        }

        public void OnLocationSelected(string code, string text)
        {
            m_countryCode = code;
            m_countryName = text;
            m_dirty = true;
        }

        private void Awake()
        {
            m_canvas = GameObject.Find("/MenuUI");

            // Detaching the template keeps it out of the scroll content that RefreshContent
            // empties. Deactivating it keeps it hidden; each copy is activated separately.
            m_guildListItem.transform.parent = null;
            m_guildListItem.SetActive(false);

            AdvancedEnabled = false;

            DoSearch();

            // The search completes later, so m_dirty is set here to draw the location field and an
            // empty list on the first Update.
            m_dirty = true;
        }

        private void RefreshContent()
        {
            if (m_countryName != null)
                m_locationInputField.text = m_countryName;

            // Children are copied to a list before being destroyed. Destroy in play mode is
            // deferred, so the old items remain until the frame ends.
            var toDestroy = m_scrollViewContent.transform.ToList().Select(it => it.gameObject).ToList();
            toDestroy.ForEach(UnityEngine.Object.Destroy);

            if (m_searchResult != null)
            {
                foreach (JSONClass item in m_searchResult["clans"].AsArray)
                {
                    GameObject obj = Instantiate(m_guildListItem, Vector3.zero, Quaternion.identity);
                    var guildListItem = obj.GetComponent<GuildListItem>();

                    // Each JSON clan entry becomes a ClanInfo wrapped in a new guild object. The
                    // guild is shown from the search data and is not requested here.
                    var guild = new MightyOnlineGuild { ClanInfo = JsonHelper.FromJsonJsonNodeToJsonClass<Rendavio.Online.RendezVous.ClanInfo>(item) };
                    guildListItem.Guild = guild;
                    guildListItem.RewardEnabled = false;
                    guildListItem.IndexEnabled = false;

                    // With worldPositionStays false the item keeps its local layout values under
                    // the scroll content. Its scale is forced to one afterwards.
                    obj.transform.SetParent(m_scrollViewContent.transform, false);

                    // Update is called directly so the item runs it once after Guild and the flags
                    // are set, before it is activated.
                    guildListItem.Update();

                    obj.transform.localScale = Vector3.one;
                    obj.SetActive(true);
                }
            }
        }

        private void Update()
        {
            if (m_dirty == false)
                return;

            m_dirty = false;
            RefreshContent();
        }

        /// <summary>
        /// Stores the guild and asks it to load its data. A null guild clears the selection without
        /// a request.
        /// </summary>
        public void UpdateAction(MightyOnlineGuild guild)
        {
            m_selectedGuild = guild;
            if (guild != null)
                guild.Request();
        }

        public void OnAdvancedOptionClicked()
        {
            AdvancedEnabled = !AdvancedEnabled;
        }

        private void DoSearch()
        {
            GuildService service = OnlineMainProcess.GuildService;
            GuildService.SearchOptions options = new GuildService.SearchOptions();

            // The typed text is wrapped as *text*, so a name containing it matches. An empty field
            // leaves Name unset.
            if (m_guildNameInputField.text != string.Empty)
                options.Name = "*" + m_guildNameInputField.text + "*";

            // Status and country filters apply only while the advanced panel is shown, even if
            // values were picked earlier.
            if (m_advancedEnabled)
            {
                // Index 0 means any status and 1 to 3 pick one of the three statuses. Any other
                // value leaves the option at its default.
                switch (m_typeDropdown.value)
                {
                    case 0:
                        options.ApplicationStatus = null;
                        break;
                    case 1:
                        options.ApplicationStatus = "AutoAccepted";
                        break;
                    case 2:
                        options.ApplicationStatus = "Moderated";
                        break;
                    case 3:
                        options.ApplicationStatus = "Closed";
                        break;
                    default:
                        break;
                }

                // Only the empty string is skipped. Before any location pick m_countryCode is
                // null, and that null is assigned.
                if (m_countryCode != string.Empty)
                    options.CountryCode = m_countryCode;
            }

            var res = service.SearchGuild("SearchGuild", options, 0);
            // The callback only stores the result and sets m_dirty; the list is rebuilt from
            // Update on the next frame.
            res.Then += () =>
            {
                m_searchResult = res.Value;
                m_dirty = true;
            };
        }

        public void OnSearchClicked()
        {
            DoSearch();
        }

        public void OnCreateClicked()
        {
            OnlineMainProcess.Instance.Create();
        }

        public void OnLocationButtonClicked()
        {
            GuildLocationPopup.Show(m_canvas, this);
        }
    }
}
