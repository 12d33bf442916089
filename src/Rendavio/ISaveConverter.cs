/*
 * Contract for types that register their save converters on a SaveManager.
 */
namespace Rendavio
{
	public interface ISaveConverter
	{
		void RegisterSaveConverters(SaveManager saveManager);
	}
}
