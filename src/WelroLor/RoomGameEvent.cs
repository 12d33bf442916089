/*
 * Room game event kinds, with only Spawn before Count, and a contract that reports an event's
 * kind.
 */
namespace WelroLor
{
    public enum RoomGameEventType
    {
        Spawn = 0,
        Count,
    }

    public interface IRoomGameEvent
    {
        RoomGameEventType GetGameEventType();
    }
}
