using SimpleJSON;

namespace Rendavio.Online.OMS
{
	/// <summary>
	/// A player's federated profile: its "public" and "private" game data, read and written through JSONClass.
	/// </summary>
	public sealed class FederatedProfile:JSONClass
	{
	}
}
