namespace Rendavio.Online.Guild
{
	/// <summary>
	/// Outcome of a guild edit; on failure ErrorCode and ErrorMessage carry the server's error.
	/// </summary>
	public sealed class EditResult
	{
		public bool Success;
		public int ErrorCode;
		public string ErrorMessage;
	}
}
