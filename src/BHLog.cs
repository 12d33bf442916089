
/// <summary>
/// Development log of the character behaviours.
/// </summary>
public static class BHLog
{
    public static void Debug(string message)
    {
        UnityEngine.Debug.Log("[BH] " + message);
    }
}
