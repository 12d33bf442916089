namespace Rendavio.Online.Guild
{
	/// <summary>
	/// Outcome of a guild creation: the new guild's id on success, the server's error otherwise.
	/// </summary>
	public sealed class CreateResult
	{
		public long GuildId = -1;
		public string ErrorMessage;
	}
}
