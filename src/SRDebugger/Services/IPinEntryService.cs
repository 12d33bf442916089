using System.Collections.Generic;

namespace SRDebugger.Services
{
    /// <summary>
    /// Called when a pin entry has completed.
    /// </summary>
    /// <param name="validPinEntered">False if the panel was cancelled, true if the pin was entered successfully.</param>
    public delegate void PinEntryCompleteCallback(bool validPinEntered);

	/// <summary>
	/// The pin is a sequence of button indices in order.
	/// </summary>
	public interface IPinEntryService
	{
		/// <summary>
		/// Returns true if the pin entry keypad is currently being shown.
		/// </summary>
		bool IsShowingKeypad { get; }

		/// <summary>
		/// Start showing the keypad for pin entry.
		/// </summary>
		/// <param name="requiredPin">List of buttons in the required order.</param>
		/// <param name="message">Message to display on the pin screen.</param>
		/// <param name="callback">Called when the pin has been entered.</param>
		/// <param name="allowCancel">If true the entry is cancelable.</param>
		void ShowPinEntry(IList<int> requiredPin, string message, PinEntryCompleteCallback callback, bool allowCancel = true);

		/// <summary>
		/// Start showing the keypad for pin entry.
		/// </summary>
		/// <param name="requiredPin">List of buttons in the required order.</param>
		/// <param name="message">Message to display on the pin screen.</param>
		/// <param name="callback">Called when the pin has been entered.</param>
		/// <param name="blockInput">Deprecated and ignored.</param>
		/// <param name="allowCancel">If true the entry is cancelable.</param>
		[System.Obsolete("blockInput param is deprecated (and ignored), please use overload without it.")]
		void ShowPinEntry(IList<int> requiredPin, string message, PinEntryCompleteCallback callback, bool blockInput, bool allowCancel);
	}
}
