/*
 * Pins and unpins option definitions, with Pin's order defaulting to -1 when omitted. It also
 * checks whether an option is pinned, holds a settable profiler pin flag and raises an event when
 * an option's pin state changes.
 */
using SRDebugger.Internal;

namespace SRDebugger.Services
{
    public interface IPinnedUIService
    {
        event System.Action<OptionDefinition, bool> OptionPinStateChanged;

        bool IsProfilerPinned { get; set; }

        void Pin(OptionDefinition option, int order = -1);
        void Unpin(OptionDefinition option);
        void UnpinAll();

        bool HasPinned(OptionDefinition option);
    }
}
