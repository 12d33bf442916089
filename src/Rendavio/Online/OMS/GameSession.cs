using SimpleJSON;

namespace Rendavio.Online.OMS
{
	/// <summary>
	/// A game session as the server returns it; "game_session_id" names it in the bucket requests.
	/// </summary>
	public sealed class GameSession:JSONClass
	{
	}
}
