/*
 * Checks a room door's rise and fall over frames in scaled game time, and which border tiles
 * RoomInfo accepts as an entrance or exit.
 */
using UnityEngine;
using WelroLor;
using Xunit;

[Collection("Engine")]
public class RoomTests
{
    [Fact]
    public void ADoorRisesWhenTheRoomClosesAndSinksAwayWhenItOpens()
    {
        TestSetup.FreshPlayer();
        var door = new GameObject("Door").AddComponent<RoomAccessBlocker>();
        // A new door starts open and sunk to y = −3.5.
        Assert.False(door.IsClosed());
        Assert.Equal(-3.5f, door.transform.position.y);

        // CloseDoor makes IsClosed true at once, but IsFullyClosed waits until the door has risen
        // to y = 0. That takes more than 4 frames and at most 14.
        door.CloseDoor();
        Assert.True(door.IsClosed());
        Assert.False(door.IsFullyClosed());
        PlayerLoop.Run(4);
        Assert.InRange(door.transform.position.y, -3.4f, -0.1f);
        PlayerLoop.Run(10);
        Assert.True(door.IsFullyClosed());
        Assert.Equal(0f, door.transform.position.y);

        // While the game is paused, OpenDoor does not move the door. Ten paused frames leave it
        // closed.
        Time.timeScale = 0f;
        door.OpenDoor();
        PlayerLoop.Run(10);
        Assert.True(door.IsClosed());
        Time.timeScale = 1f;
        PlayerLoop.Run(4);
        // IsClosed stays true while the door is still sinking, and becomes false only once it is
        // back at −3.5.
        Assert.True(door.IsClosed());
        Assert.InRange(door.transform.position.y, -3.4f, -0.1f);
        PlayerLoop.Run(10);
        Assert.False(door.IsClosed());
        Assert.Equal(-3.5f, door.transform.position.y);
    }

    [Fact]
    public void AnEntranceOrExitCountsOnlyOnTheRoomBorderAwayFromTheFirstCorner()
    {
        TestSetup.FreshPlayer();
        var room = ScriptableObject.CreateInstance<RoomInfo>();
        // In a 5 × 4 room, the border tiles are those with x equal to 0 or 4, or y equal to 0 or
        // 3.
        room.Size = new IntVector2(5, 4);

        room.Entrance.Transform.TileIndex = new IntVector2(0, 2);
        room.Exit.Transform.TileIndex = new IntVector2(2, 3);
        Assert.True(room.HasEntrance());
        Assert.True(room.HasExit());

        // (0, 0) is on the border but is the first corner, so it is refused; (2, 2) is an interior
        // tile.
        room.Entrance.Transform.TileIndex = new IntVector2(0, 0);
        room.Exit.Transform.TileIndex = new IntVector2(2, 2);
        Assert.False(room.HasEntrance());
        Assert.False(room.HasExit());

        // The opposite corner (4, 3) counts, unlike (0, 0).
        room.Entrance.Transform.TileIndex = new IntVector2(4, 3);
        room.Exit.Transform.TileIndex = new IntVector2(3, 0);
        Assert.True(room.HasEntrance());
        Assert.True(room.HasExit());
    }
}
