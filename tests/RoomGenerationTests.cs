/*
 * Builds room scenery and collision boxes from small character grids and checks placement, counts
 * and orientations. It also covers the entrance/exit validation errors, neighbour lookup by
 * orientation, random orientations and the editor's cell selection. Grid turns rows of letters
 * into an Element array indexed [x, y], and At filters a built room's environments by alias and
 * tile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mighty.Tools;
using UnityEngine;
using WelroLor;
using Xunit;
using Element = Mighty.Tools.CommonGeneration.Element;
using Orientation = Mighty.Tools.CommonGeneration.Orientation;

public class RoomGenerationTests
{
    /// <summary>Rows from top (y = 0) down: W wall, F floor, B bridge, E entrance, X exit, . empty.</summary>
    static Element[,] Grid(params string[] rows)
    {
        // The width comes from the first row, so every row must be as long as it. A letter missing
        // from the map throws KeyNotFoundException from the dictionary lookup.
        var grid = new Element[rows[0].Length, rows.Length];
        var elements = new Dictionary<char, Element>
        {
            { 'W', Element.Wall }, { 'F', Element.Floor }, { 'B', Element.Bridge },
            { 'E', Element.Entrance }, { 'X', Element.Exit }, { '.', Element.Empty },
        };
        for (int y = 0; y < rows.Length; ++y)
            for (int x = 0; x < rows[y].Length; ++x)
                grid[x, y] = elements[rows[y][x]];
        return grid;
    }

    static IEnumerable<EnvironmentInfo> At(RoomInfo room, int x, int y, EnvironmentAliases alias)
    {
        // Tiles are compared by value, so any IntVector2 with the same x and y matches.
        return room.Environments.Where(e => e.Alias == alias && e.Transform.TileIndex == new IntVector2(x, y));
    }

    [Fact]
    public void BuildsTheSceneryOfARoomFromItsTileGrid()
    {
        TestSetup.FreshPlayer();
        var room = ScriptableObject.CreateInstance<RoomInfo>();
        Element[,] grid = Grid("WWWWWW",
                               "EFFFFW",
                               "WF.BFX",
                               "WFFFFW",
                               "WWWWWW");

        // The room is built twice on purpose. The counts below only hold if a rebuild replaces the
        // first scenery instead of adding to it.
        RoomEnvironmentBuilder.BuildRoom(room, grid);
        RoomEnvironmentBuilder.BuildRoom(room, grid);

        Assert.Equal(new IntVector2(6, 5), room.Size);
        // The pivot is the centre of the tile indices: (6 − 1) / 2 = 2.5 across and (5 − 1) / 2 =
        // 2 deep.
        Assert.Equal(new Vector3(2.5f, 0f, 2f), room.Pivot);
        Assert.Equal(new IntVector2(0, 1), room.Entrance.Transform.TileIndex);
        Assert.True(Quaternion.AngleAxis(-90, Vector3.up) == room.Entrance.Transform.LocalOrientation);
        Assert.Equal(new IntVector2(5, 2), room.Exit.Transform.TileIndex);
        Assert.True(Quaternion.AngleAxis(90, Vector3.up) == room.Exit.Transform.LocalOrientation);

        // Rebuilding replaced the scenery: one floor per walkable tile, one roof per wall tile.
        Assert.Equal(12, room.Environments.Count(e => e.Alias == EnvironmentAliases.Floor));
        // Wall tiles per row are 6 + 1 + 1 + 2 + 6 = 16.
        Assert.Equal(16, room.Environments.Count(e => e.Alias == EnvironmentAliases.Roof));
        // The empty cell gets a deep pillar instead of a floor, and the floor tile just below it
        // gets a plain pillar.
        Assert.Empty(At(room, 2, 2, EnvironmentAliases.Floor));
        Assert.Single(At(room, 2, 2, EnvironmentAliases.PillarDeep));
        Assert.Single(At(room, 2, 3, EnvironmentAliases.Pillar));

        // The floor at (1, 2) has the empty cell on its right, so its single cliff faces Right.
        EnvironmentInfo cliff = Assert.Single(At(room, 1, 2, EnvironmentAliases.Cliff));
        Assert.True(CommonGeneration.GetOrientationQuaternion(Orientation.Right) == cliff.Transform.LocalOrientation);
        // This floor tile sits to the right of the bridge.
        Assert.Single(At(room, 4, 2, EnvironmentAliases.BridgeCliff));
        // Three floor neighbours: a plain bridge facing the first of them (top).
        EnvironmentInfo bridge = Assert.Single(At(room, 3, 2, EnvironmentAliases.Bridge));
        Assert.True(CommonGeneration.GetOrientationQuaternion(Orientation.Top) == bridge.Transform.LocalOrientation);
        // The wall below the entrance faces each non-empty side; the side off the grid counts as deep.
        Assert.Single(At(room, 0, 2, EnvironmentAliases.WallDeep));
        Assert.Equal(3, At(room, 0, 2, EnvironmentAliases.Wall).Count());
    }

    [Theory]
    [InlineData(new[] { "WWWW", "WFFX", "WWWW" }, "Entrance pixel not found")]
    [InlineData(new[] { "WWWW", "EFFE", "WWWW" }, "More than one entrance - (0, 1) / (3, 1)")]
    [InlineData(new[] { "WXWW", "EFFX", "WWWW" }, "More than one exit - (1, 0) / (3, 1)")]
    [InlineData(new[] { "WWWW", "EFFW", "WWWW" }, null)]
    public void ARoomNeedsOneEntranceAndAtMostOneExit(string[] rows, string error)
    {
        TestSetup.FreshPlayer();
        var room = ScriptableObject.CreateInstance<RoomInfo>();
        Exception thrown = Record.Exception(() => RoomEnvironmentBuilder.BuildRoom(room, Grid(rows)));

        // Record.Exception returns null when nothing is thrown, so the null case expects a clean
        // build. Each message names the two conflicting tiles as (x, y).
        Assert.Equal(error, thrown?.Message);
        if (error == null)
            Assert.Equal(new IntVector2(0, 0), room.Exit.Transform.TileIndex);
    }

    [Fact]
    public void EmptyCellsOnTheLastColumnAndRowGetTheirPillars()
    {
        TestSetup.FreshPlayer();
        var room = ScriptableObject.CreateInstance<RoomInfo>();

        RoomEnvironmentBuilder.BuildRoom(room, Grid("WWWW.",
                                                    "EFFFX",
                                                    "WWWW."));

        // (4, 2) is on both the last column and the last row, so its right and lower neighbours
        // are off the grid. Either pillar kind is accepted.
        Assert.NotEmpty(At(room, 4, 2, EnvironmentAliases.Pillar).Concat(At(room, 4, 2, EnvironmentAliases.PillarDeep)));
    }

    [Fact]
    public void CollisionBoxesRunAlongTheWalkableAndTheWallEdges()
    {
        TestSetup.FreshPlayer();
        var room = ScriptableObject.CreateInstance<RoomInfo>();
        RoomEnvironmentBuilder.BuildRoom(room, Grid("WWWW",
                                                    "EFFX",
                                                    "WWWW"));

        RoomCollisionGenerator.RecreateCollisionBoxes(room);
        // Recreating twice must not accumulate boxes.
        RoomCollisionGenerator.RecreateCollisionBoxes(room);

        // The corridor's top and bottom edges, each one box four tiles long.
        CollisionBoxInfo[] player = room.CollisionBoxes.Where(b => b.ColliderFlags == CollisionBoxInfo.BlockPlayer).ToArray();
        Assert.Equal(2, player.Length);
        // Each player box spans the four corridor tiles from (0, 1), so its centre is at x = (4 −
        // 1) / 2 = 1.5. The two boxes sit half a tile above and below the row.
        Assert.All(player, b => Assert.Equal((new IntVector2(0, 1), 4f, 1.5f), (b.Transform.TileIndex, b.Size.x, b.Transform.LocalPosition.x)));
        Assert.Equal(new[] { -0.5f, 0.5f }, player.Select(b => b.Transform.LocalPosition.z));

        // Both wall rows on both sides (4), and the four single wall tiles at the ends of the corridor, whose runs the entrance and exit cut.
        CollisionBoxInfo[] walls = room.CollisionBoxes.Where(b => b.ColliderFlags == CollisionBoxInfo.BlockProjectile).ToArray();
        Assert.Equal(8, walls.Length);
        Assert.Equal(4, walls.Count(b => b.Size.x == 4f));
        Assert.Equal(4, walls.Count(b => b.Size.z == 1f && b.Size.x == 1f));
        // 10 = 2 + 8, so every box carries exactly one of the two flag values compared above.
        Assert.Equal(10, room.CollisionBoxes.Count);
    }

    [Fact]
    public void NeighboursAreIndexedByOrientationAndReadNullOffTheGrid()
    {
        TestSetup.FreshPlayer();
        Element[,] grid = Grid("EF",
                               "BW");

        // The returned array is indexed by (int)Orientation. From (0, 0), the right neighbour is F
        // at (1, 0), the bottom is B at (0, 1) and the bottom-right is W at (1, 1).
        Element[] neighbours = CommonGeneration.GetNeighbours(grid, new IntVector2(0, 0));

        Assert.Equal(Element.Floor, neighbours[(int)Orientation.Right]);
        Assert.Equal(Element.Bridge, neighbours[(int)Orientation.Bottom]);
        Assert.Equal(Element.Wall, neighbours[(int)Orientation.BottomRight]);
        Assert.Equal(Element.Null, neighbours[(int)Orientation.Top]);
        Assert.Equal(Element.Null, neighbours[(int)Orientation.Left]);
        Assert.Equal(Orientation.BottomRight, CommonGeneration.GetInverseOrientation(Orientation.TopLeft));
        // Null has no opposite and maps to itself.
        Assert.Equal(Orientation.Null, CommonGeneration.GetInverseOrientation(Orientation.Null));
    }

    [Fact]
    public void RandomOrientationsAreAllAndOnlyTheEightDirections()
    {
        TestSetup.FreshPlayer();
        // Seeding the engine's random generator makes the 400 draws repeatable.
        UnityEngine.Random.InitState(7);
        var seen = new HashSet<Orientation>();
        for (int i = 0; i < 400; ++i)
            seen.Add(CommonGeneration.GetRandomOrientation());

        // The sorted set must equal exactly the values 0 to 7, so no draw may be Orientation.Null
        // or any other value.
        Assert.Equal(Enumerable.Range(0, 8).Select(i => (Orientation)i), seen.OrderBy(o => o));
    }

    [Fact]
    public void AnEditorCellIsSelectedOnceWhicheverIndexNamesIt()
    {
        TestSetup.FreshPlayer();
        var selection = new CellSelectionModel();

        // Select returns true only when the cell was not already selected.
        Assert.True(selection.Select(new IntVector2(2, 3)));
        Assert.False(selection.Select(new IntVector2(2, 3)));
        // Switch toggles a cell: here it removes (2, 3), which leaves nothing selected, and then
        // adds (1, 1).
        selection.Switch(new IntVector2(2, 3));
        Assert.False(selection.HasSelection());
        selection.Switch(new IntVector2(1, 1));
        // IntVector2.One must compare equal to the (1, 1) added by Switch.
        Assert.True(selection.IsSelected(IntVector2.One));
    }
}
