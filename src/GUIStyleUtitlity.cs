/*
 * Makes adjusted copies of Unity IMGUI styles. Each helper passes the given style to the GUIStyle
 * copy constructor and sets one or two properties in an object initializer, then returns the new
 * style.
 */
using UnityEngine;

public static class GUIStyleUtitlity
{
	#region 样式修改的辅助方法
	public static GUIStyle AlterPadding( GUIStyle original, int padding )
	{
		// One value is used for all four sides, so a padding of 4 gives a RectOffset of 4 on the
		// left, right, top and bottom.
		return new GUIStyle( original ) { padding = new RectOffset( padding, padding, padding, padding ) };
	}

	public static GUIStyle AlterMargin( GUIStyle original, int margin )
	{
		return new GUIStyle( original ) { margin = new RectOffset( margin, margin, margin, margin ) };
	}

	public static GUIStyle AlterFont( GUIStyle original, int size, FontStyle style )
	{
		return new GUIStyle( original ) { fontSize = size, fontStyle = style };	
	}

	public static GUIStyle AlterFontSize( GUIStyle original, int size )
	{
		return new GUIStyle( original ) { fontSize = size };	
	}

	public static GUIStyle AlterFontStyle( GUIStyle original, FontStyle style )
	{
		return new GUIStyle( original ) { fontStyle = style };
	}

	public static GUIStyle AlterTextColor( GUIStyle original, Color color )
	{
		// The nested initializer sets textColor on the state object that the new style's normal
		// getter returns. The state is not replaced, so its other fields, such as background, stay
		// as copied.
		return new GUIStyle( original ) { normal = { textColor = color } };	
	}

	public static GUIStyle AlterActiveTextColor( GUIStyle original, Color color )
	{
		return new GUIStyle( original ) { active = { textColor = color } };
	}

	public static GUIStyle AlterFocusedTextColor( GUIStyle original, Color color )
	{
		return new GUIStyle( original ) { focused = { textColor = color } };
	}

	public static GUIStyle AlterRichText( GUIStyle original, bool richText )
	{
		return new GUIStyle( original ) { richText = richText };
	}
	#endregion
}
