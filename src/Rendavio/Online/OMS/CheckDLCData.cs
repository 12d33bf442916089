using SimpleJSON;

namespace Rendavio.Online.OMS
{
	/// <summary>
	/// The server's answer to a content-version check.
	/// </summary>
	public sealed class CheckDLCData:JSONClass
	{
	}
}
