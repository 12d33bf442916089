/*
 * Turns a season's JSON, assigned through SeasonInfo.JSon, into chapter and objective objects plus
 * start and end dates, and exposes endless-day and war-effort data through lazily created proxies.
 * The setter does all chapter parsing at once, pairing each progress entry with the configuration
 * entry at the same position. The proxies keep a reference to the SeasonInfo rather than to the
 * JSON, so each property reads the currently assigned document on every access. Season and chapter
 * dates use yyyyMMdd, while war-effort timestamps use a 20-digit form down to microseconds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SimpleJSON;

namespace WelroLor {
  public sealed class ObjectiveInfo {
    public String Action;
    public Int32 Count;
    public Int32 Current;
    public String Target;
  }

  public sealed class ChapterInfo {
    public String Name { get; set; }
    public String Title { get; set; }
    public Int32 RewardGp { get; set; }
    /// <summary>
    /// Always -1.
    /// </summary>
    public Int32 Rank { get { return -1; } }
    public String Description { get; set; }
    public DateTime StartDate { get; set; }
    public Boolean IsAvailable { get; set; }
    public Boolean IsCleared { get; set; }
    public Boolean IsCurrent { get; set; }
    public List<ObjectiveInfo> Objectives { get; set; }
    public Int32 AvailableInHours {
      get {
        if (StartDate == default(DateTime)) {
          return -1;
        }

        var now = DateTime.Now;
        // Truncated absolute hour distance plus one, so a start 2.5 hours away, ahead or past,
        // gives 3; an unset StartDate gives -1.
        return (Int32)Math.Abs(now.Subtract(StartDate).TotalHours)+1;
      }
    }
  }

  public sealed class EndlessTime {
    private readonly DateTime m_day;

    public EndlessTime(String dayLiteral) {
      // Throws FormatException when the text is not exactly in yyyyMMdd form.
      m_day = DateTime.ParseExact(dayLiteral, "yyyyMMdd", CultureInfo.InvariantCulture);
    }

    public Boolean IsCurrent {
      get {
        // True from midnight of that day until one second before the next midnight.
        return m_day <= DateTime.Now && DateTime.Now < m_day + new TimeSpan(23, 59, 59);
      }
    }
  }

  public sealed class SeasonInfo {
    private SimpleJSON.JSONClass      m_json = new SimpleJSON.JSONClass();
    private EndlessInfoProxy          m_endless;

    public Int32 GuildRank { get; set; }
    public DateTime Started, Ended;
    public ChapterInfo CurrentChapter { get; set; }
    public String Name { get; set; }
    public List<ChapterInfo> Chapters { get; set; }

    public SimpleJSON.JSONClass JSon {
      get { return m_json; }
      set {
        m_json = value;
        // Assigning a document immediately re-derives every summary field below, and ParseExact
        // throws if a date is missing or malformed.
        GuildRank = m_json["guild_rank"]["guild_rank"].AsInt;
        // Inserts the season id into the title template wherever "{SeasonId}" appears.
        Name = m_json["season_configuration"]["title"].Value.Replace("{SeasonId}", m_json["season_configuration"]["id"].Value);

        var culture = CultureInfo.InvariantCulture;
        Started = DateTime.ParseExact(m_json["season_configuration"]["start_date"].Value, "yyyyMMdd", culture);
        Ended = DateTime.ParseExact(m_json["season_configuration"]["end_date"].Value, "yyyyMMdd", culture);

        Chapters = new List<ChapterInfo>();

        var index=0;
        // Chapters before this index count as cleared and the one equal to it as current.
        var currentChapterIndex = m_json["season_progress"]["current_chapter"].AsInt;
        foreach (var it in m_json["season_progress"]["chapters"].AsArray) {
          // Configuration is looked up by the same position as the progress entry, so both arrays
          // must list chapters in the same order.
          var configuration = m_json["season_configuration"]["chapters"][index];
          var info = new ChapterInfo {
            RewardGp = configuration["rewards"]["gp"].AsInt,
            Title = configuration["title"].Value,
            Description = configuration["description"].Value,
            Name = String.Format("Chapter {0}", index + 1),
            IsCleared = index < currentChapterIndex,
            IsCurrent = index == currentChapterIndex,
            IsAvailable = configuration["is_available"].AsBool,
            StartDate = DateTime.ParseExact(configuration["start_date"], "yyyyMMdd", culture),
          };

          var objectives = new List<ObjectiveInfo>();
          foreach (var objective in it.AsObject) {
            // Objective keys have the form action_count_target: "kill_5_goblin" gives Action
            // "kill", Count 5, Target "goblin", and the key's value becomes Current.
            var keys = objective.Key.Split('_');
            if (keys.Length != 3) {
              continue;
            }

            var newOne = new ObjectiveInfo {
              Action = keys[0],
              Target = keys[2],
            };

            // Keys whose middle part is not a non-negative integer are skipped, as are keys
            // without exactly three parts.
            if (!Int32.TryParse(keys[1], out newOne.Count) || newOne.Count < 0) {
              continue;
            }
            newOne.Current = objective.Value.AsInt;
            objectives.Add(newOne);
          }

          info.Objectives = objectives;

          Chapters.Add(info);
          // If no chapter index matches, CurrentChapter keeps whatever it held before this
          // assignment.
          if (index == currentChapterIndex) {
            CurrentChapter = info;
          }
          index++;
        }
      }
    }

    public Boolean HasStarted { get { return Started <= DateTime.Now; } }
    public Boolean HasFinished { get { return Ended < DateTime.Now; } }

    public String FinishIn {
      get { return OnlineMainProcess.GuildService.ConvertTimeTimeSpanToString(Ended - DateTime.Now); }
    }

    public String StartIn {
      get { return OnlineMainProcess.GuildService.ConvertTimeTimeSpanToString(Started - DateTime.Now); }
    }

    public EndlessInfoProxy Endless {
      // Created on first access and reused afterwards.
      get { return m_endless ?? (m_endless = new EndlessInfoProxy(this)); }
    }

    public class EndlessInfoProxy {
      private WarEffortInfoProxy m_warEffort;

      public EndlessInfoProxy(SeasonInfo season) {
        Season = season;
      }

      public SeasonInfo Season { get; private set; }

      /// <summary>
      /// Builds a fresh list from the configuration on each access, so every call re-parses the
      /// endless days.
      /// </summary>
      public List<EndlessTime> ActiveDays {
        get {
          var seasonConfiguration = Season.JSon["season_configuration"];
          var records = new List<EndlessTime>();

          foreach (var it in seasonConfiguration["endless_days"].AsArray) {
            records.Add(new EndlessTime(it.Value));
          }

          return records;
        }
      }

      public Boolean IsActive {
        get {
          if (ActiveDays == null) {
            return false;
          }

          foreach (var day in ActiveDays) {
            if (day.IsCurrent) {
              return true;
            }
          }

          return false;
        }
      }

      public WarEffortInfoProxy WarEffort {
        // Cached after first creation, like Endless.
        get { return m_warEffort = m_warEffort ?? new WarEffortInfoProxy(Season); }
      }

      public sealed class WarEffortInfoProxy {
        private readonly SeasonInfo m_season;
        public WarEffortInfoProxy(SeasonInfo season) {
          m_season = season;
        }

        /// <summary>
        /// Missing or unparsable timestamps come back as DateTime.MinValue rather than throwing.
        /// </summary>
        private DateTime _ParseDate(JSONNode node) {
          if (node == null) {
            return DateTime.MinValue;
          }

          DateTime output;
          if (!DateTime.TryParseExact(node.Value, "yyyyMMddHHmmssffffff", CultureInfo.InvariantCulture, DateTimeStyles.None, out output)) {
            return DateTime.MinValue;
          }

          return output;
        }

        public Int32 Amount {
          get { return m_season.JSon["season_progress"]["war_effort"]["amount"].AsInt; }
        }

        public DateTime BonusEnd {
          get { return _ParseDate(m_season.JSon["season_progress"]["war_effort"]["bonus_end"]); }
        }

        public DateTime CooldownEnd {
          get { return _ParseDate(m_season.JSon["season_progress"]["war_effort"]["cooldown_end"]); }
        }

        public Single GuildPointFactor {
          get { return m_season.JSon["season_progress"]["war_effort"]["gp_factor"].AsFloat; }
        }

        public DateTime LastActivation {
          get { return _ParseDate(m_season.JSon["season_progress"]["war_effort"]["last_activation"]); }
        }

        public Int32 Level {
          get { return m_season.JSon["season_progress"]["war_effort"]["level"].AsInt; }
        }

        public List<WarEffortConfigProxy> LevelsConfiguration {
          get {
            // Wraps each entry of the configured war-effort levels in a proxy, building a new list
            // on every access.
            return (from JSONNode it in m_season.JSon["season_configuration"]["war_effort"].AsArray.Children select new WarEffortConfigProxy(it)).ToList();
          }
        }

        public WarEffortState State {
          get {
            var text = m_season.JSon["season_progress"]["war_effort"]["state"].Value;
            // Matches the text against enum names exactly; unknown or empty text yields
            // Unavailable.
            return Enum.IsDefined(typeof(WarEffortState), text) ? (WarEffortState)Enum.Parse(typeof(WarEffortState), text) : WarEffortState.Unavailable;
          }
        }

        public class WarEffortConfigProxy {
          private readonly SimpleJSON.JSONNode m_node;

          public WarEffortConfigProxy(SimpleJSON.JSONNode node) {
            m_node = node;
          }

          public Int32 Amount {
            get { return m_node["amount"].AsInt; }
          }

          public GearElement Element {
            get {
              var text = m_node["element"].Value;
              // Unknown element text yields Count, which Rift's gear text shows as no element.
              return Enum.IsDefined(typeof(GearElement), text) ? (GearElement)Enum.Parse(typeof(GearElement), text) : GearElement.Count;
            }
          }

          public Single GuildPointsFactor {
            get { return m_node["gp_factor"].AsFloat; }
          }

          public Int32 Level {
            get { return m_node["level"].AsInt; }
          }

          public Int32 Quality {
            get { return m_node["quality"].AsInt; }
          }
        }
      }
    }
  }
}
