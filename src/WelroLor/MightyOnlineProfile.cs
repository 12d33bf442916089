/*
 * Keeps one player's online profile and lets callers read and write its properties by name across
 * three accessors: a private federated store, a public federated store and a public content store.
 * Request starts a refresh Async. On its Updated ticks the refresh calls Request_ to fetch the
 * content, federated and clan profiles, and raises Changed when fetched data differed from what
 * was held. Writes go through the string indexer. Commit then sends each accessor's changes, or
 * FullCommit rebuilds the whole federated data when the stored Version prefix differs from
 * ProfileVersion. Preset-keyed properties build their keys from EquipmentPreset, so that field
 * must be set before using them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Rendavio.Online;

using Player = Rendavio.Online.Player;
using Guild = Rendavio.Online.Guild;
using OMS = Rendavio.Online.OMS;
using RendezVous = Rendavio.Online.RendezVous;
using Rendavio;

namespace WelroLor
{
    /// <summary>
    /// Implements IProfileAccessor by routing every named property to the accessors created in the
    /// constructor, each of which gets this instance as its Owner.
    /// </summary>
    public sealed class MightyOnlineProfile : IProfileAccessor
    {
        /// <summary>
        /// Written as the part of Version before the first slash. IsObsolete compares that part
        /// against this value to choose between Commit and FullCommit.
        /// </summary>
        public const string ProfileVersion = "0.1.2017020601";

        /// <summary>
        /// Guards the three fetched profile references behind the ContentProfile, FederatedProfile
        /// and ClanProfile properties.
        /// </summary>
        object           m_lock = new object();
        /// <summary>
        /// Counts changes seen during a fetch. Request_ swaps it back to zero and raises Changed
        /// only if it was nonzero. It is touched only through Interlocked.
        /// </summary>
        int              m_dataUpdated;
        ProfileAccesssor m_privateFederated;
        ProfileAccesssor m_publicFederated;
        ProfileAccesssor m_publicContent;
        bool             m_autoUpdate;
        /// <summary>
        /// Seconds the refresh waits after m_lastRequest before fetching again. It is 1 after an
        /// explicit Request, and -1 while a fetch is in flight so that no second fetch starts.
        /// After a completed fetch it is the auto-update interval.
        /// </summary>
        double           m_requestMinDuration = 1.0;
        DateTime         m_lastRequest;
        /// <summary>
        /// The refresh shared by all Request callers, or null when none is running.
        /// </summary>
        Async            m_requestInProgress;

        const double              m_requestAutoUpdateDuration = 30.0f;

        public event Action Changed;

        string m_profileId = string.Empty;

        /// <summary>
        /// Turning this on in play mode starts a refresh. Turning it off does not stop a running
        /// refresh, which ends at its next completed fetch.
        /// </summary>
        public bool AutoUpdate {
            get { return m_autoUpdate; }
            set {
                m_autoUpdate = value;
                if (value && Application.isPlaying)
                    Request();
            }
        }

        RendezVous.ContentProfile m_contentProfile;
        OMS.FederatedProfile      m_federatedProfile;
        RendezVous.ClanProfile    m_clanProfile;
        /// <summary>
        /// Selects the preset whose keys Metascore, Skills and IsPresetDiscovered read and write.
        /// </summary>
        public GearElement        EquipmentPreset;

        public MightyOnlineProfile()
        {
            StashedGear = new StashedGearAccessor(){Owner = this};
            EquipedGear = new EquipedGearAccessor(){Owner = this};
            Materials   = new MaterialsAccessor()  {Owner = this};
            Stats       = new GameStatsAccessor()  {Owner = this};

            m_privateFederated = new MightyPrivateFederatedProfile();
            m_publicFederated  = new MightyPublicFederatedProfile();
            m_publicContent    = new MightyPublicContentProfileAccessor();

            m_privateFederated.Owner = this;
            m_publicFederated.Owner  = this;
            m_publicContent.Owner    = this;
        }

        /// <summary>
        /// Copies slots 1 to 8 into a zero-based array, so equipment[0] holds slot 1 and
        /// equipment[7] holds slot 8.
        /// </summary>
        public void CloneEquippedStuff(out Gear[] equipment)
        {
            equipment = new Gear[8];
            for (int i = 0; i < 8; i++)
                equipment[i] = EquipedGear[(GearSlot)(i + 1)];
        }

        /// <summary>
        /// Joins any running refresh, so concurrent callers share one Async. Setting the wait to
        /// one second first means a call made while the loop waits out its 30-second interval makes
        /// the next fetch due one second after the last one instead.
        /// </summary>
        public Async Request()
        {
            m_requestMinDuration = 1.0f;

            if (m_requestInProgress != null)
                return m_requestInProgress;

            m_requestInProgress = new Async {DebugName = "MightyOnlineProfile.Request.Update"};
            // Runs on every Updated tick of the refresh Async and decides each time whether a
            // fetch is due.
            m_requestInProgress.Updated += () => {
                var now         = DateTime.Now;
                var diff        = (now - m_lastRequest).TotalSeconds;
                var minDuration = m_requestMinDuration;

                // Entering gameplay fails the refresh and clears it, so a later Request starts a
                // new one.
                if (OnlineMainProcess.Instance.IsInGameplay) {
                    if (m_requestInProgress != null)
                        m_requestInProgress.EmitExcept();
                    m_requestInProgress = null;
                    return;
                }

                // Ticks is zero only while m_lastRequest still holds its default, so the first
                // tick always fetches. Otherwise a fetch needs a positive wait that has elapsed.
                // With a wait of 30 and the last fetch 31 seconds ago, 31 > 30 and it fetches.
                // With a wait of -1 nothing happens.
                if (m_lastRequest.Ticks == 0 || (minDuration > 0 && diff > minDuration)) {
                    m_lastRequest = now;
                    // Blocks fetches from later ticks until onNext sets a positive wait again.
                    m_requestMinDuration = -1;

                    var capturedNow = now;

                    // Called when a fetch completes. It finishes the refresh when gameplay has
                    // started or auto-update is off. Otherwise it keeps the refresh alive and
                    // schedules the next fetch one auto-update interval after this fetch started.
                    Action onNext = () => {
                        if ((OnlineMainProcess.Instance.IsInGameplay || !AutoUpdate)) {
                            if (m_requestInProgress != null)
                                m_requestInProgress.EmitThen();
                            m_requestInProgress = null;
                            return;
                        }

                        // The interval is measured from when this fetch started, not from when it
                        // completed.
                        m_lastRequest        = capturedNow;
                        m_requestMinDuration = m_requestAutoUpdateDuration;
                    };

                    // With no profile id set, nothing is fetched and the step completes at once.
                    if (m_profileId != string.Empty) {
                        var request = Request_();
                        request.Then += onNext;
                        // A failed fetch fails the outer refresh with its failure value and
                        // drops it, so the next Request starts a new refresh.
                        request.Except += () => {
                            if (m_requestInProgress != null) {
                                m_requestInProgress.FailedValue = request.FailedValue;
                            }
                            m_requestInProgress = null;
                        };
                    }
                    else
                        onNext();
                }
            };

            return m_requestInProgress;
        }


        /// <summary>
        /// Fetches the content, federated and clan profiles for m_profileId and stores each in its
        /// property. Returns a counter that completes after the clan step. A failing fetch sets the
        /// counter's FailedValue and the chain stops there.
        /// </summary>
        Async Request_()
        {
            var guildService = OnlineMainProcess.GuildService;
            var r = new AsyncCounter{DebugName = "Wait MightyOnlineProfile.Request"};

            // Raises Changed once, and only if a federated profile, clan profile or gathered
            // message box differed. The exchange reads and resets the count in one step.
            r.Then += () => {
                if (Interlocked.Exchange(ref m_dataUpdated, 0) == 0)
                    return;

                var changed = Changed;
                if (changed != null)
                    changed();
            };

            // The clan profile (the profile's guild, role and invitations) is fetched last, and counted
            // as changed like the federated profile. The counter is released with it in place.
            Action requestClanProfile = () => {
                if (OnlineMainProcess.Instance.IsUsingRendezVous) {
                    var clan = guildService.RequestClanProfile(m_profileId);
                    clan.Then += () => {
                        if (!JSONNoGarbage.IsJsonNodeEqual(ClanProfile, clan.Value))
                            Interlocked.Increment(ref m_dataUpdated);
                        ClanProfile = clan.Value;
                        r.EmitThen();
                    };
                    clan.Except += () => {
                        r.FailedValue = clan.FailedValue;
                    };
                }
                else r.EmitThen();
            };

            // Fetches the federated profile by this profile's federated id, then moves on to the
            // clan step. Without Houston it goes straight to the clan step.
            Action requestFederatedProfile = () => {
                if (OnlineMainProcess.Instance.IsUsingHouston) {
                    var federatedId    = guildService.GetFederatedId(m_profileId);
                    var profile        = guildService.RequestFederatedProfile(federatedId);
                    profile.Then += () => {
                        var oldProfile         = FederatedProfile;
                        FederatedProfile       = profile.Value;
                        // Profiles are compared by JSON content, so a profile fetched again but
                        // identical does not count as a change.
                        var profileJsonUpdated = !JSONNoGarbage.IsJsonNodeEqual(oldProfile, FederatedProfile);
                        if (profileJsonUpdated)
                            Interlocked.Increment(ref m_dataUpdated);
                        requestClanProfile();
                    };
                    profile.Except += () => {
                        r.FailedValue = profile.FailedValue;
                    };
                }
                else requestClanProfile();
            };

            // When the federated id is already known, the federated fetch starts now, alongside
            // the content fetch. Otherwise it waits until the content profile has arrived.
            var deferedRequestFederatedProfile = false;

            var knownFederatedId = guildService.GetFederatedId(m_profileId);
            if (knownFederatedId != null)
                requestFederatedProfile();
            else
                deferedRequestFederatedProfile = true;

            if (OnlineMainProcess.Instance.IsUsingRendezVous) {
                var content = guildService.RequestContentProfile(m_profileId);
                content.Then += () => {
                    // Content profile changes are stored but not counted in m_dataUpdated.
                    ContentProfile = content.Value;

                    if (deferedRequestFederatedProfile)
                        requestFederatedProfile();
                };

                content.Except += () => {
                    r.FailedValue = content.FailedValue;
                };
            }

            return r;
        }

        /// <summary>
        /// Handles a fetched message box on the main thread and always stores it through
        /// setLocalMessageBox. When its text differs from localMessageBox, it counts a change and
        /// rebuilds the typed message list. localMessageBox is the value passed in at call time and
        /// is not read again when the box arrives.
        /// </summary>
        void GatherMessages<T>(AsyncValue<SimpleJSON.JSONNode> remoteMessageBox, 
                               SimpleJSON.JSONNode localMessageBox, 
                               Action<SimpleJSON.JSONNode> setLocalMessageBox, 
                               Action<List<T>> setMessageList)
        where T : IMessageReader, new()
        {
            remoteMessageBox.MainThreadThen += () => {
                // A null old box compares as the empty string.
                var oldMessages = localMessageBox != null ? localMessageBox.ToString() : string.Empty;
                setLocalMessageBox(remoteMessageBox.Value);
                var messages = remoteMessageBox.Value.ToString();

                if (oldMessages == messages)
                    return;

                Interlocked.Increment(ref m_dataUpdated);

                // Wraps each element of the box array in a new T by setting its JsonData.
                var messageList = remoteMessageBox.Value.AsArray.Children.Select(it => {var t = new T(); t.JsonData = it; return t;}).ToList();

                // Each pass takes out and marks read only the first unread message that is both
                // auto-read and delete-on-read; any others of that kind stay in the list.
                var autoReadMessage = messageList.FirstOrDefault(it => it.IsAutoRead && it.IsDeleteOnRead && it.Status == "unread");
                if (autoReadMessage != null) {
                    messageList.Remove(autoReadMessage);
                    autoReadMessage.Read();
                }

                setMessageList(messageList);
            };
        }

        public bool IsPresetDiscovered
        {
            get { return HasDiscoveredElement(EquipmentPreset); }
            // Stores 1 or 0 under the current preset's _Discovered key.
            set { this[EquipmentPreset + "_Discovered"] = value ? 1 : 0; }
        }

        public bool HasDiscoveredElement(GearElement element)
        {
            // Neutral counts as discovered without a lookup. Other elements need their _Discovered
            // key to hold a boxed int, because the value is unboxed as int. Any nonzero value
            // means discovered.
            return element == GearElement.Neutral ? true : ((int)this[element + "_Discovered"] != 0);
        }

        /// <summary>
        /// Steps forward through element values, wrapping at Count and skipping undiscovered ones,
        /// then raises Changed. With Count 4 and preset 3, the next candidate is (3 + 1) % 4 = 0.
        /// </summary>
        public void SetNextPreset()
        {
            do {
                EquipmentPreset = (GearElement)(((int)EquipmentPreset + 1) % (int)GearElement.Count);
            } while (! IsPresetDiscovered);

            var changed = Changed;
            if (changed != null)
                changed();
        }

        public void SetPreviousPreset()
        {
            do {
                // Adding Count keeps the dividend non-negative, because C# % keeps the sign of the
                // left operand. With Count 4 and preset 0 this gives (4 + (0 - 1)) % 4 = 3 instead
                // of -1.
                EquipmentPreset = (GearElement)(((int)GearElement.Count + ((int)EquipmentPreset - 1)) % (int)GearElement.Count);
            } while (! IsPresetDiscovered);

            var changed = Changed;
            if (changed != null)
                changed();
        }

        public RendezVous.ContentProfile ContentProfile {
            get {
                lock (m_lock) return m_contentProfile;
            }
            // Also caches the timezone and level from the document. A profile not fetched yet is
            // null, and its refresh sets it.
            private set {
                lock (m_lock) {
                    m_contentProfile = value;
                    if (m_contentProfile == null)
                        return;
                    // Timezone and level are cached in fields here without writing back to the
                    // accessors, unlike the Timezone and Level setters.
                    m_timezone = m_contentProfile["document"]["timezone"].AsFloat;

                    m_level = (ushort)m_contentProfile["document"]["level"].AsInt;
                }
            }
        }

        public OMS.FederatedProfile FederatedProfile {
            get {
                lock (m_lock) return m_federatedProfile;
            }
            private set { lock (m_lock) m_federatedProfile = value; }
        }

        public RendezVous.ClanProfile ClanProfile {
            get {
                lock (m_lock) return m_clanProfile;
            }
            private set { lock (m_lock) m_clanProfile = value; }
        }

        /// <summary>
        /// Checks public federated first, then private federated, then public content, and the
        /// first non-null PropertyInfo wins.
        /// </summary>
        public PropertyInfo GetPropertyType(string index)
        {
            return (m_publicFederated.GetPropertyType(index) ??
                    m_privateFederated.GetPropertyType(index) ??
                    m_publicContent.GetPropertyType(index));
        }

        public List<string> GetEditablePropertyNames()
        {
            var propertyNames = new List<string>();

            propertyNames.AddRange(m_privateFederated.GetEditablePropertyNames());
            propertyNames.AddRange(m_publicFederated.GetEditablePropertyNames());
            propertyNames.AddRange(m_publicContent.GetEditablePropertyNames());

            return propertyNames;
        }

        /// <summary>
        /// Like GetEditablePropertyNames but leaves out the private federated names.
        /// </summary>
        public List<string> GetPublicPropertyNames()
        {
            var propertyNames = new List<string>();

            propertyNames.AddRange(m_publicFederated.GetEditablePropertyNames());
            propertyNames.AddRange(m_publicContent.GetEditablePropertyNames());

            return propertyNames;
        }

        public bool ContainsKey(string propertyName)
        {
            if (m_publicFederated.ContainsKey(propertyName))
                return true;

            if (m_privateFederated.ContainsKey(propertyName))
                return true;

            if (m_publicContent.ContainsKey(propertyName))
                return true;

            return false;
        }

        /// <summary>
        /// Compares the part of Version before the first slash with ProfileVersion. With Version
        /// "abc/7" it compares "abc" and reports obsolete unless the two match. A Version with no
        /// slash is never obsolete.
        /// </summary>
        public bool IsObsolete
        {
            get
            {
                var version       = Version;
                var versionLength = Version.IndexOf("/", StringComparison.InvariantCulture);

                if (versionLength < 0)
                    return false;

                return version.Substring(0, versionLength) != MightyOnlineProfile.ProfileVersion;
            }
        }

        /// <summary>
        /// Copies a local player profile into the online properties and does nothing until the
        /// online process is fully initialized. Values are only written to the accessors here;
        /// Commit or FullCommit sends them.
        /// </summary>
        public void FromPlayerProfile(MightyPlayerProfile playerProfile, PlayerProfileData profileData)
        {
            if (!OnlineMainProcess.Instance.IsFullyInitialized)
                return;

            Name    = playerProfile.Name;
            Version = ProfileVersion + "/" + profileData.m_versionAtSave;
            // Local offset from UTC in hours, for example 2.0 on a clock two hours ahead of UTC.
            Timezone = (float)(DateTime.Now - DateTime.UtcNow).TotalHours;

            Level                 = profileData.m_experience.CurrentLevel;
            Experience            = profileData.m_experience.CurrentExperience;
            ExperienceToNextLevel = profileData.m_experience.ExperienceToNextLevel;

            // Save Equipped Gears and Equipment Discovery state
            foreach (var preset in Enumerable.Range(0, (int)GearElement.Count).Select(i => (GearElement)i)) {
                // Setting EquipmentPreset first makes IsPresetDiscovered, Skills and Metascore
                // write this preset's keys.
                EquipmentPreset   = preset;
                IsPresetDiscovered = playerProfile.HasDiscoveredElement(preset);

                var stats = new StatsComponent();
                var metaScore = 0.0f;
                foreach (var slot in Enumerable.Range(1, 8).Select(i => (GearSlot)i)) {
                    var gear = profileData.m_stash.GetEquippedGearByPreset(slot, preset);
                    EquipedGear[slot] = gear;
                    if (gear == null)
                        continue;

                    float itemScore;
                    StatsComponent itemStats;
                    Singleton<GearGenerator>.Instance.GetItemInfo(gear, out itemScore, out itemStats);

                    // Sums stats and scores over the equipped slots. Empty slots add nothing, so a
                    // preset with no gear stores zero stats and a metascore of 0.
                    stats.AddInPlace(itemStats);
                    metaScore += itemScore;
                }

                // Writes every GameStats value, zeros included, so stats left from earlier gear
                // are overwritten.
                foreach (var stat in Enumerable.Range(0, (int)GameStats.COUNT).Select(i => (GameStats)i))
                    Stats[stat] = stats.GetStat(stat);

                Skills = profileData.m_skillSets[(int)preset].ToList();
                this.Metascore = metaScore;
            }

            // Restores Neutral so that preset-keyed reads after this call see the Neutral preset.
            EquipmentPreset = GearElement.Neutral;

            // Save Materials
            {
                var materials = profileData.m_resources.Materials;
                // Each material row becomes a bracketed, comma-joined list of its five column
                // values.
                foreach (var row in Enumerable.Range(0, (int)MaterialType.Count))
                    Materials[(MaterialType)row] = "[" + string.Join(",", Enumerable.Range(0, 5).Select(col => materials[row, col].ToString()).ToArray()) + "]";
            }

            // Just save the ones on the player profile
            var stashedGear = profileData.m_stash.StashedGear;
            // The stash is written into 150 slots. With 40 items, slots 0 to 39 hold gear URLs and
            // slots 40 to 149 are blanked, so entries from an earlier, longer stash do not linger.
            // Items past the 150th are not written.
            var visibleSize = Math.Min(stashedGear.Count, 150);
            foreach (var i in Enumerable.Range(0, visibleSize))
                StashedGear[i] = Gear.GearToUrl(stashedGear[i]);

            foreach (var j in Enumerable.Range(visibleSize, 150 - visibleSize))
                StashedGear[j] = string.Empty;

            SoftCurrency   = (int)profileData.m_resources.SoftCurrency;
            HardCurrency   = (int)profileData.m_resources.HardCurrency;
        }

        /// <summary>
        /// Reads from the first accessor that has the key, in the order private federated, public
        /// federated, public content, and returns null when none has it. Writing sets the value in
        /// every accessor that has the key and does nothing for an unknown key.
        /// </summary>
        public object this[string index]
        {
            get
            {
                if (m_privateFederated.ContainsKey(index))
                    return m_privateFederated[index];

                if (m_publicFederated.ContainsKey(index))
                    return m_publicFederated[index];

                if (m_publicContent.ContainsKey(index))
                    return m_publicContent[index];

                return null;
            }

            set
            {
                if (m_privateFederated.ContainsKey(index))
                    m_privateFederated[index] = value;

                if (m_publicFederated.ContainsKey(index))
                    m_publicFederated[index] = value;

                if (m_publicContent.ContainsKey(index))
                    m_publicContent[index] = value;
            }
        }

        /// <summary>
        /// Sends all editable federated values as one full replacement: a JSON object with a public
        /// and a private section. Only int, string and float values are written, and values of
        /// other types are left out. Public content properties are not part of it.
        /// </summary>
        public void FullCommit()
        {
            var data           = new SimpleJSON.JSONClass();
            var publicProfile  = new SimpleJSON.JSONClass();
            data.Add("public", publicProfile);

            foreach (var propertyName in m_publicFederated.GetEditablePropertyNames()) {
                var value = m_publicFederated[propertyName];
                var str   = value as string;

                if (value is int)
                    publicProfile.Add(propertyName, new SimpleJSON.JSONData((int)value));

                if (str != null)
                    publicProfile.Add(propertyName, new SimpleJSON.JSONData(str));

                if (value is float)
                    publicProfile.Add(propertyName, new SimpleJSON.JSONData((float)value));
            }

            var privateProfile = new SimpleJSON.JSONClass();
            data.Add("private", privateProfile);

            foreach (var propertyName in m_privateFederated.GetEditablePropertyNames()) {
                var value = m_privateFederated[propertyName];
                var str   = value as string;

                if (value is int)
                    privateProfile.Add(propertyName, new SimpleJSON.JSONData((int)value));

                if (str != null)
                    privateProfile.Add(propertyName, new SimpleJSON.JSONData(str));

                if (value is float)
                    privateProfile.Add(propertyName, new SimpleJSON.JSONData((float)value));
            }

            var guildService = OnlineMainProcess.GuildService;
            var request = guildService.OnlineMobileServices.SetPlayerFederatedProfileGameData(new Dictionary<string, string> {
                {"data", JsonHelper.ToJson(data)},
                {"type", "full"}
            });

            // Once the server accepts the data, pending federated edits are dropped and a refresh
            // is started to fetch the stored profile.
            request.Then += () => {
                m_publicFederated.Revert();
                m_privateFederated.Revert();
                Request();
            };
        }

        /// <summary>
        /// Replaces the federated game data with an empty object, then drops pending federated
        /// edits and starts a refresh.
        /// </summary>
        public void Reset()
        {

            var guildService = OnlineMainProcess.GuildService;
            var request = guildService.OnlineMobileServices.SetPlayerFederatedProfileGameData(new Dictionary<string, string> {
                {"data", "{}"},
                {"type", "full"}
            });

            request.Then += () => {
                m_publicFederated.Revert();
                m_privateFederated.Revert();
                Request();
            };
        }

        /// <summary>
        /// Only the federated accessors are asked, so keys held only by public content report
        /// false.
        /// </summary>
        public bool HasDefaultValue(string propertyName)
        {
            if (m_publicFederated.ContainsKey(propertyName))
                return m_publicFederated.HasDefaultValue(propertyName);

            if (m_privateFederated.ContainsKey(propertyName))
                return m_privateFederated.HasDefaultValue(propertyName);

            return false;
        }

        /// <summary>
        /// When the stored version prefix matches ProfileVersion, sends each accessor's own changes
        /// and starts a refresh. Otherwise it rewrites the federated data in full through
        /// FullCommit.
        /// </summary>
        public void Commit()
        {
            if (! IsObsolete) {
                m_publicFederated.Commit();
                m_privateFederated.Commit();
                m_publicContent.Commit();
                Request();
            } else {
                FullCommit();
            }
        }

        /// <summary>
        /// Public content edits are not reverted here.
        /// </summary>
        public void Revert()
        {
            m_publicFederated.Revert();
            m_privateFederated.Revert();
        }

        public string Name
        {
            get { return (string)this["Name"]; }
            // Written under both spellings so that each accessor's key stays in step. Reads use
            // "Name".
            set { this["Name"] = value; this["name"] = value; }
        }

        public float Metascore
        {
            get { return (float)this[EquipmentPreset + "_Metascore"]; }
            set { this[EquipmentPreset + "_Metascore"] = value; }
        }

        public string Version
        {
            get { return (string)this["Version"]; }
            set { this["Version"] = value; }
        }

        public string Model
        {
            get { return (string)this["Model"]; }
            set { this["Model"] = value; }
        }

        ushort m_level;
        /// <summary>
        /// Reads come from m_level, which the ContentProfile setter also fills from the content
        /// document. Writing sets both the "level" and "Level" keys.
        /// </summary>
        public ushort Level
        {
            get { return m_level; }
            set {
                this["level"] = (int)value;
                this["Level"] = (int)value;
                m_level = value;
            }
        }

        public int GP
        {
            // The stored int is truncated to 16 bits before widening back, so 70000 reads as 4464.
            get { return (ushort)(int)this["guild_points"]; }
        }

        public uint ExperienceToNextLevel
        {
            get { return (uint)(int)this["ExperienceToNextLevel"]; }
            set { this["ExperienceToNextLevel"] = (int)value; }
        }

        public uint Experience
        {
            get { return (uint)(int)this["Experience"]; }
            set { this["Experience"] = (int)value; }
        }

        /// <summary>
        /// Stored as one bracketed string per preset. Reading strips the first and last characters
        /// and splits on commas, so "[a,b]" gives a and b. A string shorter than two characters
        /// gives an empty list.
        /// </summary>
        public List<string> Skills
        {
            get {
                var skillLine = (string)this[EquipmentPreset + "_Skills"];
                if (skillLine.Length < 2)
                    return new List<string>();

                return skillLine.Substring(1, skillLine.Length - 2).Split(',').ToList();
            }

            set { this[EquipmentPreset + "_Skills"] = "[" + string.Join(",", value.ToArray()) + "]"; }
        }

        public int AP
        {
            get { return (int)this["AP"]; }
            set { this["AP"] = value; }
        }

        public int SoftCurrency
        {
            get { return (int)this["SoftCurrency"]; }
            set { this["SoftCurrency"] = value; }
        }

        public int HardCurrency
        {
            get { return (int)this["HardCurrency"]; }
            set { this["HardCurrency"] = value; }
        }

        public int RaidTickets
        {
            // Read straight from the content document, not from the "raid_tickets" accessor key
            // that ConsumeRaidTickets and RefillEnergy write.
            get { return ContentProfile["document"]["raid_tickets"].AsInt; }
        }

        /// <summary>
        /// Seconds per energy point regained.
        /// </summary>
        static readonly int       REFILL_DELAY_SECS = 600;

        /// <summary>
        /// Estimates current energy from the last stored energy and the server's next refill time.
        /// Offline or before full initialization it reports the maximum. With no content document
        /// or no refill time it reports -1.
        /// </summary>
        public int Energy
        {
            get {
                if (OnlineConfiguration.ConnectionMode == OnlineConfiguration.ConnectionModeType.Offline || !OnlineMainProcess.Instance.IsFullyInitialized)
                    return EnergyMaxStock;

                if (ContentProfile == null || ContentProfile["document"] == null || ContentProfile["document"]["next_energy_update"] == null)
                    return -1;

                DateTime nextRefillTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                int nextEnergyUpdate = ContentProfile["document"]["next_energy_update"].AsInt;

                // A non-positive refill time means energy is full.
                if (nextEnergyUpdate <= 0)
                    return EnergyMaxStock;

                int localEnergy = (int)this["energy"];

                // next_energy_update is in Unix seconds, and one delay before it is taken as the
                // last refill. For example, 1500 s since then gives floor(1500 / 600) = 2 refills,
                // so a stored energy of 10 reads as 12.
                nextRefillTime = nextRefillTime.AddSeconds(nextEnergyUpdate - REFILL_DELAY_SECS);
                TimeSpan elapsedTime = System.DateTime.UtcNow.Subtract(nextRefillTime);

                double elapsedSecs = elapsedTime.TotalSeconds;

                int numRefill = Math.Max(0, (int)Math.Floor(elapsedSecs / REFILL_DELAY_SECS));
                int refillEnergy = numRefill + localEnergy;
                // Past the cap, a stored value already above the cap is kept. With a cap of 30,
                // stored 29 plus 2 reads as 30, but stored 35 stays 35.
                bool isExceedingEnergy = refillEnergy > EnergyMaxStock;

                if (isExceedingEnergy)
                    return Math.Max(localEnergy, EnergyMaxStock);

                return refillEnergy;
            }

            set {
                this["energy"] = value;
            }
        }

        public int EnergyMaxStock
        {
            // Level 10 gives a cap of 35.
            get { return Level + 25; }
        }

        /// <summary>
        /// Set from server replies in RefillEnergy and GetRefillEnergyRefillCost, and 0 until one
        /// of them succeeds.
        /// </summary>
        public int HCRefillCost { get; private set; }

        
        /// <summary>
        /// Returns the next refill as a UTC time. When the stored time has already passed, it is
        /// moved forward by whole delays: 1300 s late gives ceil(1300 / 600) = 3 delays, landing
        /// 500 s in the future.
        /// </summary>
        public DateTime NextEnergyUpdate
        {
            get {
                DateTime nextRefillTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                nextRefillTime = nextRefillTime.AddSeconds(ContentProfile["document"]["next_energy_update"].AsInt);

                if (nextRefillTime < System.DateTime.UtcNow) {
                    double elapsedSecs = System.DateTime.UtcNow.Subtract(nextRefillTime).TotalSeconds;
                    int numRefillsPassed = (int)Math.Ceiling(elapsedSecs / REFILL_DELAY_SECS);
                    nextRefillTime = nextRefillTime.AddSeconds(REFILL_DELAY_SECS * numRefillsPassed);
                }

                return nextRefillTime;
            }
        }

        float m_timezone;

        public float Timezone
        {
            get { return m_timezone; }
            // Writes both the accessor key and the cached field. Only FromPlayerProfile sets it in
            // this class.
            private set { this["timezone"] = value; m_timezone = value; }
        }

        /// <summary>
        /// Uses the first membership only, and returns -1 when there is no clan profile or no
        /// membership. The id is parsed from its string value.
        /// </summary>
        public long GuildId
        {
            get {
                var clanProfile = ClanProfile;
                if (clanProfile == null)
                    return -1;

                if (clanProfile["memberships"].AsArray.Count > 0) 
                    return Convert.ToInt64(clanProfile["memberships"].AsArray[0].AsObject["clan"]["id"].Value);

                return -1;
            }
        }

        public string GuildName
        {
            get {
                var clanProfile = ClanProfile;
                if (clanProfile == null)
                    return string.Empty;

                if (clanProfile["memberships"].AsArray.Count > 0) 
                    return clanProfile["memberships"][0]["clan"]["name"].Value;

                return string.Empty;
            }
        }

        public string GuildRole
        {
            get {
                var clanProfile = ClanProfile;
                if (clanProfile == null)
                    return string.Empty;

                if (clanProfile["memberships"].AsArray.Count > 0) 
                    return clanProfile["memberships"][0]["role"].Value;

                return string.Empty;
            }
        }

        /// <summary>
        /// Returns a new empty array when no clan profile has been fetched, so callers get an array
        /// in either case.
        /// </summary>
        public SimpleJSON.JSONArray GuildInvitations
        {
            get {
                var clanProfile = ClanProfile;
                if (clanProfile == null)
                    return new SimpleJSON.JSONArray();

                return clanProfile["invitations"].AsArray;
            }
        }

        public SimpleJSON.JSONArray GuildApplications
        {
            get {
                var clanProfile = ClanProfile;
                if (clanProfile == null)
                    return new SimpleJSON.JSONArray();

                return clanProfile["applications"].AsArray;
            }
        }

        public SimpleJSON.JSONArray GuildBans
        {
            get {
                var clanProfile = ClanProfile;
                if (clanProfile == null)
                    return new SimpleJSON.JSONArray();

                return clanProfile["bans"].AsArray;
            }
        }

        public SimpleJSON.JSONNode HoustonMessageBox   { get; set; }
        public SimpleJSON.JSONNode RendezVousMessageBox { get; set; }

        public List<HoustonMessageReader>   HoustonMessages   { get; set; }
        public List<RendezVousMessageReader> RendezVousMessages { get; set; }

        /// <summary>
        /// A combined view of both message lists, where a list not yet built is passed as null.
        /// </summary>
        public IEnumerable<IMessageReader> Messages {
            get {
                return new EnumerableView<IMessageReader>(
                    HoustonMessages   != null ? HoustonMessages.Cast<IMessageReader>() : null,
                    RendezVousMessages != null ? RendezVousMessages.Cast<IMessageReader>() : null
                );
            }
        }

        public int UnreadMessageCount {
            get {
                if (Messages == null)
                    return 0;

                return Messages.Count(it => it.Status == "unread");
            }
        }

        public int AutoReadMessageCount {
            get {
                if (Messages == null)
                    return 0;

                return Messages.Count(it => it.IsAutoRead);
            }
        }

        /// <summary>
        /// Counts raw entries in the stored boxes, so it can exceed the lists, which leave out an
        /// auto-read message taken out while gathering.
        /// </summary>
        public int AvailableMessageCount {
            get { 
                return 
                    (HoustonMessageBox   != null ? HoustonMessageBox.AsArray.Count : 0) +
                    (RendezVousMessageBox != null ? RendezVousMessageBox.AsArray.Count : 0);
            }
        }

        /// <summary>
        /// On success, stores the server's remaining count under "raid_tickets".
        /// </summary>
        public AsyncValue<SimpleJSON.JSONClass> ConsumeRaidTickets(int raidTicketsAmount) {
            var resp = OnlineMainProcess.PlayerService.ConsumeResource(Player.ResourceType.raid_tickets, raidTicketsAmount);
            resp.Then += () => {
                this["raid_tickets"] = resp.Value["current_raid_tickets"].AsInt;
            };
            return resp;
        }

        /// <summary>
        /// The server's remaining energy becomes the stored value that Energy counts refills from.
        /// </summary>
        public AsyncValue<SimpleJSON.JSONClass> ConsumeEnergy(int energyAmount) {
            var resp = OnlineMainProcess.PlayerService.ConsumeResource(Player.ResourceType.energy, energyAmount);
            resp.Then += () => {
                this["energy"] = resp.Value["current_energy"].AsInt;
            };
            return resp;
        }

        /// <summary>
        /// A refill with no amount. The reply also updates raid tickets and the refill cost.
        /// </summary>
        public AsyncValue<SimpleJSON.JSONClass> RefillEnergy() {
            var resp = OnlineMainProcess.PlayerService.RefillResource(Player.ResourceType.energy, null);
            resp.Then += () => {
                this["energy"] = resp.Value["current_energy"].AsInt;
                this["raid_tickets"] = resp.Value["current_raid_tickets"].AsInt;
                HCRefillCost = resp.Value["hc_refill_cost"].AsInt;
            };
            return resp;
        }

        public AsyncValue<SimpleJSON.JSONClass> GiveEnergy(int energyAmount) {
            var resp = OnlineMainProcess.PlayerService.RefillResource(Player.ResourceType.energy, energyAmount);
            resp.Then += () => {
                this["energy"] = resp.Value["current_energy"].AsInt;
            };
            return resp;
        }

        public AsyncValue<SimpleJSON.JSONClass> GetRefillEnergyRefillCost() {
            var resp = OnlineMainProcess.PlayerService.GetEnergyRefillCost();
            resp.Then += () => {
                HCRefillCost = resp.Value["hc_refill_cost"].AsInt;
            };
            return resp;
        }
        
        /// <summary>
        /// Only the signed-in player's own profile gets a message box. For any other profile this
        /// returns null, so callers must check before attaching handlers.
        /// </summary>
        public AsyncValue<SimpleJSON.JSONNode> RequestHoustonMessageBox() {
            var guildService = OnlineMainProcess.GuildService;
            var wsAPI        = OnlineMainProcess.OnlineMobileServices;

            if (m_profileId == guildService.GetPlayerProfileId())
                return wsAPI.GetMessageBox(null);
            else
                return null;
        }

        public AsyncValue<SimpleJSON.JSONNode> RequestRendezVousMessageBox() {
            var guildService = OnlineMainProcess.GuildService;
            var rendezVous   = OnlineMainProcess.RendezVous;

            if (m_profileId == guildService.GetPlayerProfileId())
                return rendezVous.GetMailbox("native");
            else
                return null;
        }

        /// <summary>
        /// Switching profile takes the cached content and federated profiles from the guild service
        /// at once, clears the clan profile, and starts a refresh when the online process is fully
        /// initialized. Without RendezVous the previous content profile is kept.
        /// </summary>
        public string ProfileId {
            get { return m_profileId; }
            set {
                var process      = OnlineMainProcess.Instance;
                var guildService = OnlineMainProcess.GuildService;
                m_profileId = value;

                if (process.IsUsingRendezVous) {
                    ContentProfile = guildService.GetContentProfile(m_profileId);
                }

                FederatedProfile = process.IsUsingHouston ? guildService.GetFederatedProfileByProfileId(m_profileId) : null;
                ClanProfile      = null;

                if (OnlineMainProcess.Instance.IsFullyInitialized)
                    Request();
            }
        }

        public StashedGearAccessor  StashedGear;
        public EquipedGearAccessor  EquipedGear;
        public MaterialsAccessor    Materials;
        public GameStatsAccessor    Stats;
    }
}
