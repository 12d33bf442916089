using System;

namespace Rendavio.Online.OMS
{
	/// <summary>
	/// Endpoint URLs sent by the configuration server, filled from JSON by field name.
	/// </summary>
	[Serializable]
	public sealed class HoustonConfiguration
	{
		public string user_profile;
		public string game_session;
		public string dlc_check;
		public string google_receipt_validation;
	}
}
