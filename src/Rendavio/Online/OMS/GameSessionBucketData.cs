using SimpleJSON;

namespace Rendavio.Online.OMS
{
	/// <summary>
	/// One entry of a game session's shared bucket, read through JSONClass.
	/// </summary>
	public sealed class GameSessionBucketData:JSONClass
	{
	}
}
