namespace Rendavio.Online.UbiServices.Native
{
	/// <summary>
	/// Holds the online-services SDK facade for the session; its event client carries the tracking
	/// events. Init opens the facade and Release drops it, so Facade is null outside that span.
	/// </summary>
	public sealed class NativeUbiService : ManualSingleton<NativeUbiService>, IService
	{
		public NativeUbiService()
		{
		}

		// Written with global:: because inside Rendavio.Online the name UbiServices means this
		// project's namespace, not the SDK's.
		public global::UbiServices.Facade Facade
		{
			get;
			private set;
		}

		public void Init()
		{
			if (Facade == null)
				Facade = new global::UbiServices.Facade();
		}

		/// <summary>
		/// The facade sends nothing on its own, so there is nothing to pump each frame.
		/// </summary>
		public void Update()
		{
		}

		public void Release()
		{
			Facade = null;
		}
	}
}
