namespace WelroLor
{
	/// <summary>
	/// Describes an online-profile key: the JSON type its value is read as and the value it has
	/// while neither a local edit nor the server gives one. (Not System.Reflection's.)
	/// </summary>
	public sealed class PropertyInfo
	{
		public ContentType	ContentType		{ get; private set; }
		public object		DefaultValue	{ get; private set; }

		public PropertyInfo(ContentType contentType, object defaultValue)
		{
			ContentType		= contentType;
			DefaultValue	= defaultValue;
		}
	}
}
