// Stand-in for the SRDebugger plug-in's types that the project's own service interfaces in
// src/SRDebugger name (SRDebugger, SRDebugger.Services, SRDebugger.Internal): the profiler's frame
// buffer, a system-information entry, the trigger's pin corner, a bug report, the console service
// and an option definition. The interfaces only pass them along, so they carry no members.
namespace SRDebugger
{
    public sealed class CircularBuffer<T> { }

    public sealed class InfoEntry { }

    public enum PinAlignment { TopLeft, TopRight, BottomLeft, BottomRight }
}

namespace SRDebugger.Services
{
    public sealed class BugReport { }

    public interface IConsoleService { }
}

namespace SRDebugger.Internal
{
    public sealed class OptionDefinition { }
}
