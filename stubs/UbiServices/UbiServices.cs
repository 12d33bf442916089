// Stand-in for the online-services SDK (namespace UbiServices): the facade, its event client and the
// event types the tracking code builds. Nothing is sent: the event client keeps every event it is
// given, in order, in Events.
using System;
using System.Collections.Generic;

namespace UbiServices
{
    // SDK-side string; the event types copy its text when built, since callers dispose it right after.
    public sealed class String : IDisposable
    {
        public String(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }

        public void Dispose()
        {
            Value = null;
        }
    }

    public sealed class Json : IDisposable
    {
        public Json(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public void Dispose()
        {
            Text = null;
        }
    }

    public static class LanguageId
    {
        public enum Enum
        {
            UNKNOWN,
            EN,
        }
    }

    public static class SubtitlesActivation
    {
        public enum Enum
        {
            ACTIVE,
        }
    }

    public abstract class EventInfoBase
    {
    }

    public sealed class EventInfoCustom : EventInfoBase
    {
        public EventInfoCustom(String name, Json content)
        {
            Name = name.Value;
            Content = content.Text;
        }

        public string Name { get; private set; }
        public string Content { get; private set; }
    }

    public abstract class EventInfoContext : EventInfoBase
    {
        protected EventInfoContext(String contextType, String contextName)
        {
            ContextType = contextType.Value;
            ContextName = contextName.Value;
        }

        public string ContextType { get; private set; }
        public string ContextName { get; private set; }
    }

    public sealed class EventInfoContextStart : EventInfoContext
    {
        public EventInfoContextStart(String contextType, String contextName) : base(contextType, contextName)
        {
        }
    }

    public sealed class EventInfoContextStop : EventInfoContext
    {
        public EventInfoContextStop(String contextType, String contextName) : base(contextType, contextName)
        {
        }
    }

    public sealed class EventInfoGameLocalization : EventInfoBase
    {
        public EventInfoGameLocalization(LanguageId.Enum audioLanguage, LanguageId.Enum textLanguage, LanguageId.Enum displayLanguage, SubtitlesActivation.Enum subtitles)
        {
            TextLanguage = textLanguage;
        }

        public LanguageId.Enum TextLanguage { get; private set; }
    }

    public sealed class EventClient
    {
        readonly List<EventInfoBase> m_events = new List<EventInfoBase>();

        public IReadOnlyList<EventInfoBase> Events
        {
            get { return m_events; }
        }

        public void pushEvent(EventInfoBase eventInfo)
        {
            if (eventInfo == null)
                throw new ArgumentNullException("eventInfo");
            m_events.Add(eventInfo);
        }
    }

    public sealed class Facade
    {
        readonly EventClient m_eventClient = new EventClient();

        public EventClient getEventClient()
        {
            return m_eventClient;
        }
    }
}
