/*
 * Debug trigger contract with a settable enabled flag and a settable PinAlignment position.
 */
namespace SRDebugger.Services
{
	public interface IDebugTriggerService
	{
		bool IsEnabled { get; set; }

		PinAlignment Position { get; set; }
	}
}
