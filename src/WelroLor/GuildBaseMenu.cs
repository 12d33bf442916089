/*
 * Base classes for guild menu pages that redraw lazily. Any change only marks the page dirty, and
 * the next Update calls RefreshUi once, so several changes in one frame cause a single refresh.
 * Each subclass picks which online guild or profile objects to watch. It subscribes to their
 * Changed events in OnEnable, then unsubscribes and drops them in OnDisable, so overrides must
 * call the base methods.
 */
using UnityEngine;

namespace WelroLor
{
    public class GuildBaseMenu : MonoBehaviour
    {
        /// <summary>
        /// True means RefreshUi is due on the next Update; it starts true so a new page draws once.
        /// </summary>
        bool m_dirty = true;

        public virtual void Awake()
        {
            ContentUpdated();
        }

        public virtual void OnEnable()
        {
            ContentUpdated();
        }

        public virtual void OnDisable()
        {

        }

        public void ContentUpdated()
        {
            m_dirty = true;
        }

        void Update()
        {
            if (!m_dirty)
            {
                return;
            }

            // The flag is cleared before RefreshUi runs, so a ContentUpdated call made during the
            // refresh schedules another refresh next frame instead of being lost.
            m_dirty = false;

            RefreshUi();
        }

        public virtual void RefreshUi()
        {
            
        }

        public static GameObject InstantiateInGameObject(GameObject parent, GameObject prefab)
        {
            GameObject item = Instantiate(prefab, Vector3.zero, Quaternion.identity);
            if (item == null)
            {
                return null;
            }
            item.transform.SetParent(parent.transform, false);
            item.transform.localScale = Vector3.one;
            return item;
        }
    }

    public class GuildPlayerClanBaseMenu : GuildBaseMenu
    {
        protected MightyOnlineGuild m_guild;

        public override void OnEnable()
        {
            base.OnEnable();
            m_guild = OnlineMainProcess.Instance.PlayerGuild;
            // OnDisable must remove this same handler; otherwise the disabled page stays
            // referenced by the shared guild and keeps being marked dirty.
            m_guild.Changed += ContentUpdated;
        }

        public override void OnDisable()
        {
            base.OnDisable();
            // This relies on OnEnable having run, since m_guild is null before that.
            m_guild.Changed -= ContentUpdated;
            m_guild = null;
        }
    }

    public class GuildClanAndPlayerBaseMenu : GuildBaseMenu
    {
        protected MightyOnlineGuild m_guild;
        protected MightyOnlineProfile m_profile;

        public override void OnEnable()
        {
            base.OnEnable();
            m_profile = OnlineMainProcess.Instance.PlayerProfile;
            m_profile.Changed += ContentUpdated;
            m_guild = OnlineMainProcess.Instance.PlayerGuild;
            m_guild.Changed += ContentUpdated;
        }

        public override void OnDisable()
        {
            base.OnDisable();
            m_profile.Changed -= ContentUpdated;
            m_profile = null;
            m_guild.Changed -= ContentUpdated;
            m_guild = null;
        }

        /// <summary>
        /// Asks the profile and then the guild to fetch again; this only works while the page is
        /// enabled, because both fields are null otherwise.
        /// </summary>
        public void Request()
        {
            m_profile.Request();
            m_guild.Request();
        }
    }

    public class GuildSelectedClanAndPlayerBaseMenu : GuildBaseMenu
    {
        protected MightyOnlineGuild m_guild;
        protected MightyOnlineProfile m_profile;

        /// <summary>
        /// Stays -1 until GuildId is set. Set the id before the page is enabled, because OnEnable
        /// reads it to build the guild object.
        /// </summary>
        long m_guildId = -1;
        public long GuildId { set { m_guildId = value; } }

        public override void OnEnable()
        {
            base.OnEnable();
            m_profile = OnlineMainProcess.Instance.PlayerProfile;
            m_profile.Changed += ContentUpdated;
            // Each enable builds a new guild object for the chosen id instead of using a shared
            // one, and requests its data straight away.
            m_guild = new MightyOnlineGuild { GuildId = m_guildId };
            m_guild.Changed += ContentUpdated;
            m_guild.Request();
        }

        public override void OnDisable()
        {
            base.OnDisable();
            m_profile.Changed -= ContentUpdated;
            m_profile = null;
            m_guild.Changed -= ContentUpdated;
            m_guild = null;
        }

        public void Request()
        {
            m_profile.Request();
            m_guild.Request();
        }
    }

    /// <summary>
    /// The season pages (chapters, endless, ranking, war effort): the target guild's next refresh
    /// brings its current season too.
    /// </summary>
    public class GuildTargetClanBaseMenu : GuildBaseMenu
    {
        protected MightyOnlineGuild m_guild;

        public override void OnEnable()
        {
            base.OnEnable();
            // Watches the shared target guild rather than the player's own guild.
            m_guild = OnlineMainProcess.Instance.TargetGuild;
            m_guild.Changed += ContentUpdated;
            m_guild.AddRequuestSeason();
        }

        public override void OnDisable()
        {
            base.OnDisable();
            m_guild.Changed -= ContentUpdated;
            m_guild = null;
        }
    }

    public class GuildPlayerTargetClanBaseMenu : GuildBaseMenu
    {
        protected MightyOnlineProfile m_profile;

        public override void OnEnable()
        {
            base.OnEnable();
            // Watches the shared target profile and, unlike the guild variants, requests nothing
            // itself.
            m_profile = OnlineMainProcess.Instance.TargetProfile;
            m_profile.Changed += ContentUpdated;
        }

        public override void OnDisable()
        {
            base.OnDisable();
            m_profile.Changed -= ContentUpdated;
            m_profile = null;
        }
    }
}
