/*
 * Exposes the debugger version as a compile-time string constant.
 */
namespace SRDebugger
{
    public static class VersionInfo
    {
        public const string Version = "1.5.1";
    }
}
