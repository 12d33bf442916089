using SimpleJSON;

namespace Rendavio.Online.OMS
{
	/// <summary>
	/// The server's list of open game sessions (matchmaking answer).
	/// </summary>
	public sealed class GameSessions:JSONClass
	{
	}
}
