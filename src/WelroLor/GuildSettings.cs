/*
 * Form that mirrors a MightyOnlineGuild in input fields, a dropdown and a banner image. Apply
 * copies field text into the guild, and RefreshUi writes the guild's values back into the fields.
 * Banner and location come from popups that call back through the listener interfaces. Each
 * callback stores the pick, raises DataChanged, applies the fields and calls ContentUpdated. The
 * guild starts with id -1 and is replaced by Revert, and its Changed event is tied to
 * ContentUpdated only while the form is enabled.
 */
using System;
using Rendavio;
using Rendavio.Online.Guild;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public sealed class GuildSettings : GuildBaseMenu, ILocationSelectionListener, IBannerSelectionListener
    {
        /// <summary>
        /// Raised by OnDataChanged before the fields are applied, so listeners see the guild
        /// without the latest typed text.
        /// </summary>
        public Action DataChanged;

        private GameObject m_canvas;
        [SerializeField] private InputField m_guildNameInputField;
        [SerializeField] private RawImage m_bannerRawImage;
        [SerializeField] private InputField m_descriptionInputField;
        [SerializeField] private Dropdown m_typeDropdown;
        [SerializeField] private InputField m_mightyRequiredInputField;
        [SerializeField] private InputField m_levelRequiredInputField;
        [SerializeField] private InputField m_locationInputField;

        /// <summary>
        /// Dropdown index order, with index 0 as AutoAccepted. On the search screen index 0 means
        /// any status.
        /// </summary>
        private readonly string[] m_guildTypes = { "AutoAccepted", "Moderated", "Closed" };

        public GuildSettings()
        {
            Guild = new MightyOnlineGuild { GuildId = -1 };
        }

        public MightyOnlineGuild Guild
        {
            get;
            private set;
        }

        public bool AreAllFieldsValid
        {
            get
            {
                // Only name and location are required; description and requirements may be empty.
                return m_guildNameInputField.text != string.Empty && m_locationInputField.text != string.Empty;
            }
        }

        public void OnBannerSelected(string banner)
        {
            Guild.Banner = banner;

            OnDataChanged();
        }

        public void OnLocationSelected(string code, string text)
        {
            // Only the code is stored. The location field is filled from the guild's CountryFull
            // on refresh.
            Guild.CountryCode = code;

            OnDataChanged();
        }

        public override void Awake()
        {
            base.Awake();

            m_canvas = GameObject.Find("/MenuUI");
        }

        /// <summary>
        /// Replaces Guild with a fresh object and keeps only the id, so all unsaved edits are
        /// dropped. While enabled, this form's handler moves to the new object; other handlers
        /// stay on the old one.
        /// </summary>
        public void Revert()
        {
            long id = Guild.GuildId;
            Guild.Changed -= ContentUpdated;
            Guild = new MightyOnlineGuild { GuildId = id };
            // A disabled form is subscribed later by OnEnable, so subscribing here too would
            // attach the handler twice.
            if (isActiveAndEnabled)
            {
                Guild.Changed += ContentUpdated;
            }
        }

        public override void OnEnable()
        {
            base.OnEnable();
            Guild.Changed += ContentUpdated;
        }

        public override void OnDisable()
        {
            base.OnDisable();
            Guild.Changed -= ContentUpdated;
        }

        public override void RefreshUi()
        {
            base.RefreshUi();

            m_bannerRawImage.texture = Guild.BannerImage;
            m_guildNameInputField.text = Guild.Name;
            m_descriptionInputField.text = Guild.Description;
            // IndexOf gives -1 for a status that is not in m_guildTypes, such as an unset one.
            m_typeDropdown.value = Array.IndexOf<string>(m_guildTypes, Guild.ApplicationStatus);
            m_mightyRequiredInputField.text = Convert.ToString(Guild.RequiredMighty);
            m_levelRequiredInputField.text = Convert.ToString(Guild.RequiredLevel);
            m_locationInputField.text = Guild.CountryFull;
        }

        public void OnDataChanged()
        {
            if (DataChanged != null)
                DataChanged();

            // Apply runs first so typed text is on Guild before ContentUpdated. RefreshUi writes
            // every field back from Guild and would otherwise restore older values.
            Apply();
            ContentUpdated();
        }

        public void Apply()
        {
            Guild.Name = m_guildNameInputField.text;
            Guild.Description = m_descriptionInputField.text;
            // The dropdown index picks the status string in m_guildTypes order.
            Guild.ApplicationStatus = m_guildTypes[m_typeDropdown.value];
            // A field that does not hold a number, such as an empty one, keeps the guild's value.
            int required;
            if (int.TryParse(m_mightyRequiredInputField.text, out required))
                Guild.RequiredMighty = required;
            if (int.TryParse(m_levelRequiredInputField.text, out required))
                Guild.RequiredLevel = required;
        }

        public void OnLocationButtonClicked()
        {
            GuildLocationPopup.Show(m_canvas, this);
        }

        public void OnBannerButtonClicked()
        {
            GuildBannerPopup.Show(m_canvas, this);
        }
    }
}
