using SimpleJSON;

namespace Rendavio.Online.OMS
{
	/// <summary>
	/// The server's answer to a store receipt: "code" and the order fields, read through JSONClass.
	/// </summary>
	public sealed class ReceiptValidation:JSONClass
	{
	}
}
