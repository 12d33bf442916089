/*
 * Generates a room's environment list from an element grid. BuildRoom passes the grid to
 * CreateEnvironments, which resets the room's size, pivot, entrance, exit and environment list. It
 * then visits every cell row by row, records the single entrance and the optional exit, and calls
 * CreateElementAt for each cell. CreateElementAt first decides whether a pillar goes on the cell,
 * using a bitmask of Empty cells, and then adds floor, bridge or wall pieces chosen from the four
 * neighbours. Every piece is appended to roomInfo.Environments, with orientations turned into
 * quaternions through CommonGeneration.
 */
using System;
using System.Collections.Generic;
using Mighty.Tools;
using UnityEngine;

public sealed class RoomEnvironmentBuilder
{
    public static void BuildRoom(WelroLor.RoomInfo roomInfo, CommonGeneration.Element[,] grid)
    {
        CreateEnvironments(grid, roomInfo);
    }

    private static void CreateEnvironments(CommonGeneration.Element[,] grid, WelroLor.RoomInfo roomInfo)
    {
        var position = new IntVector2();
        IntVector2 entranceLocation = null;
        IntVector2 exitLocation = null;
        // Size must be set before the cell loop, because CreateFloor reads roomInfo.Size to tell
        // border cells apart.
        roomInfo.Size.x = grid.GetLength(0);
        roomInfo.Size.y = grid.GetLength(1);
        // The pivot sits at the grid centre in tile units. Example: a 10 by 6 grid gives x 4.5 and
        // z 2.5.
        roomInfo.Pivot.x = (grid.GetLength(0) / 2f) - 0.5f;
        roomInfo.Pivot.z = (grid.GetLength(1) / 2f) - 0.5f;
        roomInfo.Entrance = new WelroLor.RoomEntranceInfo();
        roomInfo.Exit = new WelroLor.RoomExitInfo();
        // The environment list is cleared, so a rebuild replaces the earlier pieces rather than
        // adding to them.
        roomInfo.Environments.Clear();

        // Rows form the outer loop, so environments are appended row by row from y = 0, left to
        // right within each row.
        for (int y = 0; y < grid.GetLength(1); ++y)
        {
            for (int x = 0; x < grid.GetLength(0); ++x)
            {
                position.x = x;
                position.y = y;

                switch (grid[x, y])
                {
                    case CommonGeneration.Element.Entrance:
                        if (entranceLocation != null)
                        {
                            // Only one entrance is allowed. The exception is thrown mid-scan,
                            // after roomInfo has already been reset and partly filled.
                            throw new Exception(String.Format("More than one entrance - {0} / {1}", entranceLocation, position));
                        }
                        entranceLocation = new IntVector2(x, y);
                        break;

                    case CommonGeneration.Element.Exit:
                        if (exitLocation != null)
                        {
                            throw new Exception(String.Format("More than one exit - {0} / {1}", exitLocation, position));
                        }
                        exitLocation = new IntVector2(x, y);
                        break;

                    default:
                        break;
                }

                // Every cell goes through CreateElementAt, Empty cells included, since a pillar is
                // decided for every cell.
                CreateElementAt(x, y, grid, roomInfo);
            }
        }
        // A missing entrance is an error, while a missing exit is handled later by CreateExit.
        if (entranceLocation == null)
        {
            throw new Exception("Entrance pixel not found");
        }

        if (entranceLocation == exitLocation)
        {
            throw new Exception("Entrance and exit on the same position");
        }
        CreateEntrance(entranceLocation, roomInfo);
        CreateExit(exitLocation, roomInfo);
    }

    /// <summary>
    /// Pillars are created before the cell's own pieces. Entrance and Exit cells are built exactly
    /// like Floor cells.
    /// </summary>
    private static void CreateElementAt(int x, int y, CommonGeneration.Element[,] grid, WelroLor.RoomInfo roomInfo)
    {
        var position = new IntVector2(x, y);
        CommonGeneration.Element element = grid[x, y];
        CommonGeneration.Element[] neighbours = CommonGeneration.GetNeighbours(grid, position);

        CreatePillars(position, grid, neighbours, roomInfo);
        switch (element)
        {
            case CommonGeneration.Element.Floor:
                CreateFloor(position, grid, neighbours, roomInfo);
                break;
            case CommonGeneration.Element.Bridge:
                CreateBridge(position, neighbours, roomInfo);
                break;
            case CommonGeneration.Element.Entrance:
                CreateFloor(position, grid, neighbours, roomInfo);
                break;
            case CommonGeneration.Element.Exit:
                CreateFloor(position, grid, neighbours, roomInfo);
                break;
            case CommonGeneration.Element.Wall:
                CreateWall(position, neighbours, roomInfo);
                break;
            case CommonGeneration.Element.Empty:
                break;
        }
    }

    /// <summary>
    /// Indexed by the 4-bit mask built in CreatePillars, so it holds sixteen entries, and masks 0
    /// and 15 map to null and produce no pillar. Each entry pairs a rotation with the selector that
    /// the switch in CreatePillars turns into an alias and an element index.
    /// </summary>
    private static readonly PillarInfo[] s_pillarInfos = new PillarInfo[]
    {
        null,
        new PillarInfo(CommonGeneration.GetOrientationQuaternion(CommonGeneration.Orientation.TopRight), 2),
        new PillarInfo(CommonGeneration.GetOrientationQuaternion(CommonGeneration.Orientation.BottomLeft), 2),

        new PillarInfo(CommonGeneration.GetOrientationQuaternion(CommonGeneration.Orientation.TopLeft), 2),
        new PillarInfo(CommonGeneration.GetOrientationQuaternion(CommonGeneration.Orientation.Left), 2),
        new PillarInfo(CommonGeneration.GetOrientationQuaternion(CommonGeneration.Orientation.Top), 4),

        new PillarInfo(CommonGeneration.GetOrientationQuaternion(CommonGeneration.Orientation.Left), 4),
        new PillarInfo(CommonGeneration.GetOrientationQuaternion(CommonGeneration.Orientation.Left), 0),
        new PillarInfo(CommonGeneration.GetOrientationQuaternion(CommonGeneration.Orientation.BottomRight), 2),

        new PillarInfo(CommonGeneration.GetOrientationQuaternion(CommonGeneration.Orientation.Right), 4),
        new PillarInfo(CommonGeneration.GetOrientationQuaternion(CommonGeneration.Orientation.Bottom), 4),

        new PillarInfo(CommonGeneration.GetOrientationQuaternion(CommonGeneration.Orientation.BottomRight), 0),
        new PillarInfo(CommonGeneration.GetOrientationQuaternion(CommonGeneration.Orientation.BottomLeft), 0),
        new PillarInfo(CommonGeneration.GetOrientationQuaternion(CommonGeneration.Orientation.TopRight), 0),
        new PillarInfo(CommonGeneration.GetOrientationQuaternion(CommonGeneration.Orientation.BottomLeft), 0),
        null
    };

    /// <summary>
    /// One lookup entry: the pillar rotation and the selector read by the switch in CreatePillars.
    /// </summary>
    sealed class PillarInfo
    {
        public readonly Quaternion Orientation;
        public readonly int ElementIndex;
        public PillarInfo(Quaternion orientation, int elementIndex)
        {
            Orientation = orientation;
            ElementIndex = elementIndex;
        }
    }

    /// <summary>
    /// Adds a bit for each Empty cell: 8 for the cell itself, 4 for its right neighbour, 2 for its
    /// top neighbour and 1 for its left neighbour. Example: an Empty cell with an Empty right
    /// neighbour and non-Empty top and left gives 12. Entry 12 is BottomLeft with selector 0, which
    /// becomes a Pillar with ElementIndex 1.
    /// </summary>
    public static void CreatePillars(IntVector2 position, CommonGeneration.Element[,] grid, CommonGeneration.Element[] neighbours, WelroLor.RoomInfo roomInfo)
    {
        CommonGeneration.Element element = CommonGeneration.GetElementAt(grid, position);
        CommonGeneration.Element neighbourTop = neighbours[(int)CommonGeneration.Orientation.Top];
        CommonGeneration.Element neighbourLeft = neighbours[(int)CommonGeneration.Orientation.Left];
        CommonGeneration.Element neighbourRight = neighbours[(int)CommonGeneration.Orientation.Right];

        int topRightPillar = (element == CommonGeneration.Element.Empty) ? 8 : 0;
        int topLeftPillar = (neighbourRight == CommonGeneration.Element.Empty) ? 4 : 0;
        int bottomRightPillar = (neighbourTop == CommonGeneration.Element.Empty) ? 2 : 0;
        int bottomLeftPillar = (neighbourLeft == CommonGeneration.Element.Empty) ? 1 : 0;
        int value = topRightPillar + topLeftPillar + bottomRightPillar + bottomLeftPillar;
        // A Null top or left neighbour forces the mask to 0, whose table entry is null, so no
        // pillar is created for that cell.
        if (neighbourTop == CommonGeneration.Element.Null || neighbourLeft == CommonGeneration.Element.Null)
        {
            value = 0;
        }

        PillarInfo pillarInfo = s_pillarInfos[value];

        if (pillarInfo != null)
        {
            WelroLor.EnvironmentInfo objectInfo = new WelroLor.EnvironmentInfo();

            // Selector 4 maps to ElementIndex 0, selector 0 to 1 and selector 2 to 2, and odd
            // selectors choose PillarDeep instead of Pillar. Every case uses the same tile and a
            // local offset of (0.5, 0, 0.5).
            switch (pillarInfo.ElementIndex)
            {
                case 0:
                    objectInfo.Alias = WelroLor.EnvironmentAliases.Pillar;
                    objectInfo.ElementIndex = 1;
                    objectInfo.Transform.TileIndex = new IntVector2(position.x, position.y);
                    objectInfo.Transform.LocalOrientation = pillarInfo.Orientation;
                    objectInfo.Transform.LocalPosition = new Vector3(0.5f, 0f, 0.5f);
                    break;
                case 1:
                    objectInfo.Alias = WelroLor.EnvironmentAliases.PillarDeep;
                    objectInfo.ElementIndex = 1;
                    objectInfo.Transform.TileIndex = new IntVector2(position.x, position.y);
                    objectInfo.Transform.LocalOrientation = pillarInfo.Orientation;
                    objectInfo.Transform.LocalPosition = new Vector3(0.5f, 0f, 0.5f);
                    break;
                case 2:
                    objectInfo.Alias = WelroLor.EnvironmentAliases.Pillar;
                    objectInfo.ElementIndex = 2;
                    objectInfo.Transform.TileIndex = new IntVector2(position.x, position.y);
                    objectInfo.Transform.LocalOrientation = pillarInfo.Orientation;
                    objectInfo.Transform.LocalPosition = new Vector3(0.5f, 0f, 0.5f);
                    break;
                case 3:
                    objectInfo.Alias = WelroLor.EnvironmentAliases.PillarDeep;
                    objectInfo.ElementIndex = 2;
                    objectInfo.Transform.TileIndex = new IntVector2(position.x, position.y);
                    objectInfo.Transform.LocalOrientation = pillarInfo.Orientation;
                    objectInfo.Transform.LocalPosition = new Vector3(0.5f, 0f, 0.5f);
                    break;
                case 4:
                    objectInfo.Alias = WelroLor.EnvironmentAliases.Pillar;
                    objectInfo.ElementIndex = 0;
                    objectInfo.Transform.TileIndex = new IntVector2(position.x, position.y);
                    objectInfo.Transform.LocalOrientation = pillarInfo.Orientation;
                    objectInfo.Transform.LocalPosition = new Vector3(0.5f, 0f, 0.5f);
                    break;
                case 5:
                    objectInfo.Alias = WelroLor.EnvironmentAliases.PillarDeep;
                    objectInfo.ElementIndex = 0;
                    objectInfo.Transform.TileIndex = new IntVector2(position.x, position.y);
                    objectInfo.Transform.LocalOrientation = pillarInfo.Orientation;
                    objectInfo.Transform.LocalPosition = new Vector3(0.5f, 0f, 0.5f);
                    break;
            }

            // Cells past the last column or row read as Null.
            if (CommonGeneration.IsWallElement(grid[position.x, position.y]) && CommonGeneration.IsWallElement(CommonGeneration.GetElementAt(grid, position.x, position.y + 1))
                 && CommonGeneration.IsWallElement(CommonGeneration.GetElementAt(grid, position.x + 1, position.y)) && !CommonGeneration.IsWalkableElement(CommonGeneration.GetElementAt(grid, position.x + 1, position.y + 1)))
            {
                // The checks from here on only change the alias to PillarDeep and never touch
                // ElementIndex or the transform. This first one fires when the cell and its y + 1
                // and x + 1 neighbours are walls and the diagonal at (x + 1, y + 1) is not
                // walkable.
                objectInfo.Alias = WelroLor.EnvironmentAliases.PillarDeep;
            }
            else if (CommonGeneration.IsDeep(grid[position.x, position.y]))
            {
                // Otherwise, a deep cell, or a deep neighbour at x + 1 or y + 1, also gives
                // PillarDeep.
                objectInfo.Alias = WelroLor.EnvironmentAliases.PillarDeep;
            }
            else if (CommonGeneration.IsDeep(CommonGeneration.GetElementAt(grid, position.x + 1, position.y)))
            {
                objectInfo.Alias = WelroLor.EnvironmentAliases.PillarDeep;
            }
            else if (CommonGeneration.IsDeep(CommonGeneration.GetElementAt(grid, position.x, position.y + 1)))
            {
                objectInfo.Alias = WelroLor.EnvironmentAliases.PillarDeep;
            }
            // This test is separate from the chain above. position.x > 0 guards the direct read of
            // the left cell, and a deep diagonal at (x + 1, y + 1) is the fallback.
            if (position.x > 0 && (CommonGeneration.IsDeep(grid[position.x, position.y])) && (CommonGeneration.IsDeep(grid[position.x - 1, position.y])))
            {
                objectInfo.Alias = WelroLor.EnvironmentAliases.PillarDeep;
            }
            else if (CommonGeneration.IsDeep(CommonGeneration.GetElementAt(grid, position.x + 1, position.y + 1)))
            {
                objectInfo.Alias = WelroLor.EnvironmentAliases.PillarDeep;
            }
            // The pillar is appended before any floor, bridge or wall piece of the same cell.
            roomInfo.Environments.Add(objectInfo);
        }
    }

    /// <summary>
    /// Adds a cliff facing each Empty neighbour and a bridge cliff facing each Bridge neighbour,
    /// then one floor piece.
    /// </summary>
    private static void CreateFloor(IntVector2 position, CommonGeneration.Element[,] grid, CommonGeneration.Element[] neighbours, WelroLor.RoomInfo roomInfo)
    {
        var around = new Dictionary<CommonGeneration.Orientation, CommonGeneration.Element>();

        CommonGeneration.Element element = grid[position.x, position.y];

        FillAroundDictionary(around, CommonGeneration.Orientation.Top, neighbours);
        FillAroundDictionary(around, CommonGeneration.Orientation.Left, neighbours);
        FillAroundDictionary(around, CommonGeneration.Orientation.Bottom, neighbours);
        FillAroundDictionary(around, CommonGeneration.Orientation.Right, neighbours);

        // around contain all the neighbours of the position
        foreach (var pair in around)
        {
            if (pair.Value == CommonGeneration.Element.Empty)
            {
                // this condition fix the cliff create cut off by the outside board
                if ((position.x > 0) && (position.x < (roomInfo.Size.x - 1))
                    && (position.y > 0) && (position.y < (roomInfo.Size.y - 1))
                    && element != CommonGeneration.Element.Entrance
                    && element != CommonGeneration.Element.Exit
                    || CommonGeneration.IsOutOfBounds(grid, position + CommonGeneration.GetNeighbourOffset(pair.Key)) == false)
                {
                    // Because && binds tighter than ||, a cliff is added when the cell is an inner
                    // cell that is neither entrance nor exit, or when the Empty neighbour lies
                    // inside the grid. An edge cell therefore gets no cliff toward the outside.
                    AddEnvironment(position, WelroLor.EnvironmentAliases.Cliff, 0, pair.Key, roomInfo);
                }
            }
            else if (pair.Value == CommonGeneration.Element.Bridge)
            {
                AddEnvironment(position, WelroLor.EnvironmentAliases.BridgeCliff, 0, pair.Key, roomInfo);
            }
        }
        // The floor piece is appended after the cell's cliff pieces, with an orientation from
        // GetRandomOrientation.
        AddEnvironment(position, WelroLor.EnvironmentAliases.Floor, 0, CommonGeneration.GetRandomOrientation(), roomInfo);
    }

    /// <summary>
    /// Counts the floor neighbours, then takes the direction of the first floor neighbour the
    /// dictionary enumeration yields. With no floor neighbour it takes the first Bridge neighbour
    /// instead, and orientation stays Null if there is neither.
    /// </summary>
    private static void CreateBridge(IntVector2 position, CommonGeneration.Element[] neighbours, WelroLor.RoomInfo roomInfo)
    {
        var around = new Dictionary<CommonGeneration.Orientation, CommonGeneration.Element>();

        CommonGeneration.Orientation orientation = CommonGeneration.Orientation.Null;
        int floorNeighbourCount = 0;

        FillAroundDictionary(around, CommonGeneration.Orientation.Top, neighbours);
        FillAroundDictionary(around, CommonGeneration.Orientation.Left, neighbours);
        FillAroundDictionary(around, CommonGeneration.Orientation.Bottom, neighbours);
        FillAroundDictionary(around, CommonGeneration.Orientation.Right, neighbours);

        foreach (var pair in around)
        {
            if (CommonGeneration.IsFloorElement(pair.Value))
            {
                ++floorNeighbourCount;
            }
        }

        foreach (var pair in around)
        {
            if (floorNeighbourCount > 0)
            {
                if (CommonGeneration.IsFloorElement(pair.Value))
                {
                    orientation = pair.Key;
                    break;
                }
            }
            else
            {
                if (pair.Value == CommonGeneration.Element.Bridge)
                {
                    orientation = pair.Key;
                    break;
                }
            }
        }

        CommonGeneration.Orientation inverseOrientation = CommonGeneration.GetInverseOrientation(orientation);
        // With exactly one floor neighbour the piece is a BridgeStart facing the inverse of that
        // floor's direction. With none or several it is a plain Bridge facing the chosen
        // direction. Example: one floor neighbour on Left gives a BridgeStart with the inverse of
        // Left.
        if (floorNeighbourCount == 1)
        {
            AddEnvironment(position, WelroLor.EnvironmentAliases.BridgeStart, 0, inverseOrientation, roomInfo);
        }
        else
        {
            AddEnvironment(position, WelroLor.EnvironmentAliases.Bridge, 0, orientation, roomInfo);
        }
    }

    /// <summary>
    /// Adds a WallDeep facing each deep neighbour and a Wall facing each other non-Empty neighbour,
    /// walls included, then a Roof facing Top. config stays 0 for every piece.
    /// </summary>
    private static void CreateWall(IntVector2 position, CommonGeneration.Element[] neighbours, WelroLor.RoomInfo roomInfo)
    {
        var around = new Dictionary<CommonGeneration.Orientation, CommonGeneration.Element>();

        int config = 0;

        FillAroundDictionary(around, CommonGeneration.Orientation.Top, neighbours);
        FillAroundDictionary(around, CommonGeneration.Orientation.Left, neighbours);
        FillAroundDictionary(around, CommonGeneration.Orientation.Bottom, neighbours);
        FillAroundDictionary(around, CommonGeneration.Orientation.Right, neighbours);

        // around contain all the neighbours of the position
        foreach (var pair in around)
        {
            if (CommonGeneration.IsDeep(pair.Value))
            {
                AddEnvironment(position, WelroLor.EnvironmentAliases.WallDeep, config, pair.Key, roomInfo);
            }
            else if (pair.Value != CommonGeneration.Element.Empty)
            {
                AddEnvironment(position, WelroLor.EnvironmentAliases.Wall, config, pair.Key, roomInfo);
            }
        }

        AddEnvironment(position, WelroLor.EnvironmentAliases.Roof, 0, CommonGeneration.Orientation.Top, roomInfo);
    }

    private static void CreateEntrance(IntVector2 position, WelroLor.RoomInfo roomInfo)
    {
        // The entrance location is non-null here, because CreateEnvironments throws first when no
        // entrance was found.
        roomInfo.Entrance.Transform = new MightyTileTransform(position, FindOrientation(roomInfo, position));
    }

    private static void CreateExit(IntVector2 position, WelroLor.RoomInfo roomInfo)
    {
        // When the grid has no exit, the exit is placed at tile (0, 0) through the single-argument
        // transform constructor.
        if (position != null)
        {
            roomInfo.Exit.Transform = new MightyTileTransform(position, FindOrientation(roomInfo, position));
        }
        else
        {
            roomInfo.Exit.Transform = new MightyTileTransform(new IntVector2(0, 0));
        }
    }

    /// <summary>
    /// Picks a rotation from the border the tile lies on: x = 0 gives -90 degrees about up, the
    /// last column 90, row y = 0 180, and any other tile identity. The x tests run first, so corner
    /// (0, 0) gets -90.
    /// </summary>
    public static Quaternion FindOrientation(WelroLor.RoomInfo roomInfo, IntVector2 position)
    {
        Quaternion quaternion = Quaternion.identity;
        if (position.x == 0)
        {
            quaternion = Quaternion.AngleAxis(-90, Vector3.up);
        }
        else if (position.x == roomInfo.Size.x - 1)
        {
            quaternion = Quaternion.AngleAxis(90, Vector3.up);
        }
        else if (position.y == 0)
        {
            quaternion = Quaternion.AngleAxis(180, Vector3.up);
        }
        return quaternion;
    }

    /// <summary>
    /// Sets only the alias, element index, tile and rotation. LocalPosition is left as
    /// EnvironmentInfo creates it, unlike the pillars, which set it.
    /// </summary>
    private static void AddEnvironment(IntVector2 position, WelroLor.EnvironmentAliases alias, int aliasIndex, CommonGeneration.Orientation orientation, WelroLor.RoomInfo roomInfo)
    {
        var environmentInfo = new WelroLor.EnvironmentInfo();
        environmentInfo.Alias = alias;
        environmentInfo.ElementIndex = aliasIndex;
        environmentInfo.Transform.TileIndex = position;
        environmentInfo.Transform.LocalOrientation = CommonGeneration.GetOrientationQuaternion(orientation);
        roomInfo.Environments.Add(environmentInfo);
    }

    /// <summary>
    /// The neighbours array is indexed by the orientation's integer value, so it must follow the
    /// order of the Orientation enum.
    /// </summary>
    private static void FillAroundDictionary(Dictionary<CommonGeneration.Orientation, CommonGeneration.Element> around, CommonGeneration.Orientation orientation, CommonGeneration.Element[] neighbours)
    {
        around[orientation] = neighbours[(int)orientation];
    }
}
