// Stand-in for the in-game bug-report client plug-in (Bloomberg): the event it raises once a report
// has been sent, with the report's custom data, file paths and file contents. Nothing sends reports
// here, so the event is only held.
using System.Collections.Generic;

namespace Bloomberg
{
    public static class BloombergUnityClient
    {
        public static event System.Action<Dictionary<string, string>, Dictionary<string, string>, Dictionary<string, byte[]>> OnReportSent;
    }
}
