/*
 * Service contract with Init, Update and Release methods, none of which takes arguments.
 */
namespace Rendavio.Online
{
	public interface IService
	{
		void Init();

		void Update();

		void Release();
	}
}
