using System;
using UnityEngine;
using SRDebugger.Services;
using SRF;

namespace SRDebugger
{
    /// <summary>
    /// Called when the debugger visibility changes.
    /// </summary>
    /// <param name="isVisible">True if visible, false if hidden.</param>
    public delegate void VisibilityChangedDelegate(bool isVisible);

	 /// <summary>
    /// Which tabs are in the panel by default.
    /// </summary>
    public enum DefaultTabs
    {
        /// <summary>
        /// Ordinals are stored in the nullable ActiveTab, and OpenTab takes them as well.
        /// </summary>
        SystemInformation,
        Options,
        Console,
        Profiler,
        BugReporter
    }
}
