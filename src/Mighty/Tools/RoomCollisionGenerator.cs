/*
 * Turns a room's environment list into an element grid and then into box colliders along the edges
 * in that grid. CreateGridFromRoom fills the grid. CreateCollisionBoxes makes two passes:
 * walkable-or-null cells get BlockPlayer and wall cells get BlockProjectile, and each pass scans
 * four directions. A scan merges adjacent cells that pass the test while their neighbour in the
 * scanned direction fails into one run. Each run becomes a single box appended to
 * roomInfo.CollisionBoxes. Only RecreateCollisionBoxes clears the list, so calling the public
 * CreateCollisionBoxes twice doubles the boxes.
 */
#region

using WelroLor;
using UnityEngine;

#endregion

namespace Mighty.Tools
{
    public sealed class RoomCollisionGenerator
    {
        /// <summary>
        /// The grid size comes from roomInfo.Size, so every environment, entrance and exit tile
        /// index must lie inside it or the array write throws IndexOutOfRangeException.
        /// </summary>
        public static CommonGeneration.Element[,] CreateGridFromRoom(RoomInfo roomInfo)
        {
            CommonGeneration.Element[,] grid = new CommonGeneration.Element[roomInfo.Size.x, roomInfo.Size.y];

            for (int x = 0; x < grid.GetLength(0); ++x)
            {
                for (var y = 0; y < grid.GetLength(1); ++y)
                {
                    // Every cell starts Empty, and tiles the loop below never writes keep that
                    // value.
                    grid[x, y] = CommonGeneration.Element.Empty;
                }
            }

            // Environments are applied in list order, so a later entry on the same tile overwrites
            // an earlier one. Null, Floor and Teleport all count as Floor, and aliases not named
            // in the switch leave the cell unchanged.
            foreach (EnvironmentInfo environmentInfo in roomInfo.Environments)
            {
                var x = environmentInfo.Transform.TileIndex.x;
                var y = environmentInfo.Transform.TileIndex.y;
                switch (environmentInfo.Alias)
                {
                    case EnvironmentAliases.Null:
                    case EnvironmentAliases.Floor:
                    case EnvironmentAliases.Teleport:
                        grid[x, y] = CommonGeneration.Element.Floor;
                        break;
                    case EnvironmentAliases.Bridge:
                    case EnvironmentAliases.BridgeStart:
                        grid[x, y] = CommonGeneration.Element.Bridge;
                        break;
                    case EnvironmentAliases.Wall:
                    case EnvironmentAliases.WallDeep:
                    case EnvironmentAliases.Roof:
                        grid[x, y] = CommonGeneration.Element.Wall;
                        break;
                }
            }
            // Entrance and exit are written after the environments, so they replace whatever
            // element the tile held.
            if (roomInfo.HasEntrance())
            {
                grid[roomInfo.Entrance.Transform.TileIndex.x, roomInfo.Entrance.Transform.TileIndex.y] = CommonGeneration.Element.Entrance;
            }
            if (roomInfo.HasExit())
            {
                grid[roomInfo.Exit.Transform.TileIndex.x, roomInfo.Exit.Transform.TileIndex.y] = CommonGeneration.Element.Exit;
            }
            return grid;
        }

        /// <summary>
        /// The list is cleared first because the generation methods only append. Without the clear,
        /// the old boxes would stay beside the new ones.
        /// </summary>
        public static void RecreateCollisionBoxes(RoomInfo roomInfo)
        {
            CommonGeneration.Element[,] grid = CreateGridFromRoom(roomInfo);
            roomInfo.CollisionBoxes.Clear();
            CreateCollisionBoxes(grid, roomInfo);
        }

        public static void CreateCollisionBoxes(CommonGeneration.Element[,] grid, RoomInfo roomInfo)
        {
            CreateCollisionBoxes(grid, CommonGeneration.IsWalkableOrNullElement, CollisionBoxInfo.BlockPlayer, roomInfo);
            CreateCollisionBoxes(grid, CommonGeneration.IsWallElement, CollisionBoxInfo.BlockProjectile, roomInfo);
        }

        /// <summary>
        /// Each direction gets its own half-tile offset from the cell origin. The row scan applies
        /// Top -0.5 and Bottom 0.5 along z, and the column scan applies Left -0.5 and Right 0.5
        /// along x.
        /// </summary>
        private static void CreateCollisionBoxes(CommonGeneration.Element[,] grid, CommonGeneration.TestElement elementTest, int block, RoomInfo roomInfo)
        {
            CreateHorizontalCollisionBoxes(grid, roomInfo, CommonGeneration.Orientation.Top, -0.5f, elementTest, block);
            CreateHorizontalCollisionBoxes(grid, roomInfo, CommonGeneration.Orientation.Bottom, 0.5f, elementTest, block);
            CreateVerticalCollisionBoxes(grid, roomInfo, CommonGeneration.Orientation.Left, -0.5f, elementTest, block);
            CreateVerticalCollisionBoxes(grid, roomInfo, CommonGeneration.Orientation.Right, 0.5f, elementTest, block);
        }

        /// <summary>
        /// Scans each row from left to right and keeps the open run in startTopCollider and
        /// countTopCollider. A run stays open while cells pass elementTest and their tested
        /// neighbour fails.
        /// </summary>
        private static void CreateHorizontalCollisionBoxes(CommonGeneration.Element[,] grid, RoomInfo roomInfo,
            CommonGeneration.Orientation testedNeighbour, float zOffset, CommonGeneration.TestElement elementTest, int block)
        {
            IntVector2 testedPosition;

            var position = new IntVector2();
            for (var y = 0; y < grid.GetLength(1); ++y)
            {
                var startTopCollider = -1;
                var countTopCollider = 0;
                for (var x = 0; x < grid.GetLength(0); ++x)
                {
                    position.x = x;
                    position.y = y;
                    // At the grid border the neighbour position can fall outside the array, so it
                    // is read through GetElementAt rather than by indexing grid.
                    testedPosition = position + CommonGeneration.GetNeighbourOffset(testedNeighbour);
                    CommonGeneration.Element element = CommonGeneration.GetElementAt(grid, position);
                    CommonGeneration.Element testedElement = CommonGeneration.GetElementAt(grid, testedPosition);

                    if (elementTest(element))
                    {
                        if (!elementTest(testedElement))
                        {
                            if (countTopCollider > 0)
                            {
                                ++countTopCollider;
                            }
                            else
                            {
                                startTopCollider = x;
                                countTopCollider = 1;
                            }
                        }
                        else if (countTopCollider > 0)
                        {
                            // A passing cell whose neighbour also passes has no exposed edge in
                            // this direction, so it closes the open run without joining it.
                            CreateHorizontalCollisionBox(roomInfo, zOffset, y, ref startTopCollider, ref countTopCollider, block);
                        }
                    }
                    else if (countTopCollider > 0)
                    {
                        // A failing cell closes the open run. Example: if x = 2..4 pass with
                        // failing neighbours and x = 5 fails, one box is made with start 2 and
                        // count 3.
                        CreateHorizontalCollisionBox(roomInfo, zOffset, y, ref startTopCollider, ref countTopCollider, block);
                    }
                }
                // Closes a run that reaches the last column, since no later cell would end it.
                if (countTopCollider > 0)
                {
                    CreateHorizontalCollisionBox(roomInfo, zOffset, y, ref startTopCollider, ref countTopCollider, block);
                }
            }
        }

        /// <summary>
        /// Uses the same run logic as the row scan with the axes swapped: each column is walked
        /// along y, and each run becomes a box along z.
        /// </summary>
        private static void CreateVerticalCollisionBoxes(CommonGeneration.Element[,] grid, RoomInfo roomInfo,
            CommonGeneration.Orientation testedNeighbour, float zOffset, CommonGeneration.TestElement elementTest, int block)
        {
            IntVector2 testedPosition;

            var position = new IntVector2();
            for (var x = 0; x < grid.GetLength(0); ++x)
            {
                var startTopCollider = -1;
                var countTopCollider = 0;
                for (var y = 0; y < grid.GetLength(1); ++y)
                {
                    position.x = x;
                    position.y = y;
                    testedPosition = position + CommonGeneration.GetNeighbourOffset(testedNeighbour);
                    CommonGeneration.Element element = CommonGeneration.GetElementAt(grid, position);
                    CommonGeneration.Element testedElement = CommonGeneration.GetElementAt(grid, testedPosition);

                    if (elementTest(element))
                    {
                        if (!elementTest(testedElement))
                        {
                            if (countTopCollider > 0)
                            {
                                ++countTopCollider;
                            }
                            else
                            {
                                startTopCollider = y;
                                countTopCollider = 1;
                            }
                        }
                        else if (countTopCollider > 0)
                        {
                            CreateVerticalCollisionBox(roomInfo, zOffset, x, ref startTopCollider, ref countTopCollider, block);
                        }
                    }
                    else if (countTopCollider > 0)
                    {
                        CreateVerticalCollisionBox(roomInfo, zOffset, x, ref startTopCollider, ref countTopCollider, block);
                    }
                }
                if (countTopCollider > 0)
                {
                    CreateVerticalCollisionBox(roomInfo, zOffset, x, ref startTopCollider, ref countTopCollider, block);
                }
            }
        }

        /// <summary>
        /// Size.z is the run length, and LocalPosition.z = count / 2 - 0.5 centres the box over the
        /// run. Example: count 3 gives 1.0, the middle of tiles start to start + 2. The offset
        /// passed in goes to LocalPosition.x.
        /// </summary>
        private static void CreateVerticalCollisionBox(RoomInfo roomInfo, float xOffset, int x, ref int startTopCollider, ref int countTopCollider, int block)
        {
            var collisionBox = new CollisionBoxInfo();
            collisionBox.Size.x = 1;
            collisionBox.Size.y = 1;
            collisionBox.Size.z = countTopCollider;
            collisionBox.Transform.TileIndex.x = x;
            collisionBox.Transform.TileIndex.y = startTopCollider;
            collisionBox.Transform.LocalOrientation = Quaternion.AngleAxis(90, Vector3.forward);
            collisionBox.Transform.LocalPosition.x = xOffset;
            collisionBox.Transform.LocalPosition.z = (countTopCollider / 2f) - 0.5f;
            collisionBox.ColliderFlags = block;
            roomInfo.CollisionBoxes.Add(collisionBox);
            // Resetting the caller's run state through ref lets the scan begin the next run fresh.
            startTopCollider = -1;
            countTopCollider = 0;
        }

        /// <summary>
        /// Mirrors CreateVerticalCollisionBox along x. Size.x is the run length, LocalPosition.x =
        /// count / 2 - 0.5 (count 4 gives 1.5), and the offset goes to LocalPosition.z. The box is
        /// turned 90 degrees about Vector3.left instead of Vector3.forward.
        /// </summary>
        private static void CreateHorizontalCollisionBox(RoomInfo roomInfo, float zOffset, int y, ref int startTopCollider, ref int countTopCollider, int block)
        {
            var collisionBox = new CollisionBoxInfo();
            collisionBox.Size.x = countTopCollider;
            collisionBox.Size.y = 1;
            collisionBox.Size.z = 1;
            collisionBox.Transform.TileIndex.x = startTopCollider;
            collisionBox.Transform.TileIndex.y = y;
            collisionBox.Transform.LocalOrientation = Quaternion.AngleAxis(90, Vector3.left);
            collisionBox.Transform.LocalPosition.x = (countTopCollider / 2f) - 0.5f;
            collisionBox.Transform.LocalPosition.z = zOffset;
            collisionBox.ColliderFlags = block;
            roomInfo.CollisionBoxes.Add(collisionBox);
            startTopCollider = -1;
            countTopCollider = 0;
        }
    }
}
