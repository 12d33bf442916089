// Stand-in for the Unity engine's immediate-mode GUI styles (UnityEngine.GUIStyle, GUIStyleState,
// RectOffset): values the game copies and changes; nothing is drawn.
using System;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    [Serializable]
    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    /// <summary>How a piece of GUI looks; a copy has its own offsets and states.</summary>
    [Serializable]
    public class GUIStyle
    {
        public RectOffset padding = new RectOffset();
        public RectOffset margin = new RectOffset();
        public int fontSize;
        public FontStyle fontStyle;
        public bool richText;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyleState active = new GUIStyleState();
        public GUIStyleState focused = new GUIStyleState();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            richText = other.richText;
            normal = new GUIStyleState { textColor = other.normal.textColor };
            active = new GUIStyleState { textColor = other.active.textColor };
            focused = new GUIStyleState { textColor = other.focused.textColor };
        }
    }
}
