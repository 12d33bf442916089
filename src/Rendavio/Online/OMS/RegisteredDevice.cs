using System;

namespace Rendavio.Online.OMS
{
	/// <summary>
	/// The server's answer to a device registration, filled from JSON by field name.
	/// </summary>
	[Serializable]
	public sealed class RegisteredDevice
	{
		[Serializable]
		public sealed class Device
		{
			/// <summary>
			/// Session credential sent with every later request; keep it out of logs.
			/// </summary>
			public string ubimobi_access_token;
			public string federated_id;
		}

		public Device device;
	}
}
