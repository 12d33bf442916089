/*
 * Contract for objects updated through an explicit ManualUpdate call.
 */
namespace WelroLor
{
	public interface IManualUpdatable
	{
		void ManualUpdate();
	}
}
