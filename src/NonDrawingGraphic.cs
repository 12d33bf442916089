using UnityEngine.UI;

/// <summary>
/// A UI Graphic that draws nothing: it only gives its rectangle to the raycasts (a touch area).
/// </summary>
public class NonDrawingGraphic : Graphic
{
}
