/*
 * Declares a callback type that takes nothing and returns nothing, for the Android back button.
 */
namespace Rendavio
{
	public delegate void AndroidBackButtonCallback();
}
