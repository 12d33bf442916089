namespace WelroLor
{
	/// <summary>
	/// Comparison values the character shader's _OutlineComp/_ShadowComp take (the engine's
	/// CompareFunction numbering): never draws the outline/shadow, equal draws it where the
	/// stencil matches.
	/// </summary>
	public enum MaterialCullParameterValues
	{
		never = 1,
		equal = 3,
	}
}
