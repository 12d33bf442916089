using System;
using SRF;
using SRF.UI;

namespace SRDebugger.Services
{
    /// <summary>
    /// A panel can be loaded but hidden; Unload frees it from memory.
    /// </summary>
    public interface IDebugPanelService
    {
        /// <summary>
        /// Get if the debug panel UI is loaded. This does not indicate if the panel is visible or not.
        /// </summary>
        bool IsLoaded { get; }

        /// <summary>
        /// Get or set if the debug panel is visible.
        /// </summary>
        bool IsVisible { get; set; }

        /// <summary>
        /// Gets the currently active tab index.
        /// </summary>
        DefaultTabs? ActiveTab { get; }

        /// <summary>
        /// Event raised when the debugger visibility changes.
        /// </summary>
		event System.Action<IDebugPanelService, bool> VisibilityChanged;

		/// <summary>
		/// Unload the debug panel UI from memory.
		/// </summary>
		void Unload();

		/// <summary>
		/// Opens the given tab.
		/// </summary>
		void OpenTab(DefaultTabs tab);
    }
}
