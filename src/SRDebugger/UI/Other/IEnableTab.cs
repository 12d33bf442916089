/*
 * Contract for a tab that reports only a read-only IsEnabled flag.
 */
using UnityEngine;

namespace SRDebugger.UI.Other
{
	public interface IEnableTab
	{
		bool IsEnabled { get; }
	}
}
