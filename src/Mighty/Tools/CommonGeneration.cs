/*
 * Provides shared helpers for a tile grid of Element values indexed [x, y]. It classifies
 * elements, reads cells so that positions outside the grid come back as Element.Null, and maps the
 * eight Orientation values to neighbour offsets, opposite directions and rotations about the up
 * axis. The lookup sets and tables are filled once in the static constructor. NeighbourOffsets is
 * indexed by the orientation's integer value, so neighbour lookups depend on the enum keeping its
 * first eight members in their current order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mighty.Tools
{
    public static class CommonGeneration
    {
        public enum Orientation
        {
            /// <summary>
            /// The first eight members go round the compass in order, so adding 4 modulo 8 gives
            /// the opposite direction. Count equals 8 and sizes the per-direction tables. Null
            /// comes after the directions so it is not treated as one.
            /// </summary>
            Top, TopLeft, Left, BottomLeft, Bottom, BottomRight, Right, TopRight, Count, Null,
        }

        public enum Element
        {
            Wall, Floor, Bridge, Entrance, Exit, Empty, Null,
        }

        public delegate bool TestElement(Element element);

        /// <summary>
        /// Floor elements are Floor, Entrance and Exit. The walkable set adds Bridge, so a bridge
        /// can be walked on but is not counted as floor.
        /// </summary>
        private static readonly HashSet<Element> FloorElements;
        private static readonly HashSet<Element> WalkableElements;
        /// <summary>
        /// This map has no entries for Count or Null, so GetOrientationQuaternion throws
        /// KeyNotFoundException for those two values.
        /// </summary>
        private static readonly Dictionary<Orientation, Quaternion> Orientations;
        private static readonly IntVector2[] NeighbourOffsets;

        public static Quaternion GetOrientationQuaternion( Orientation orientation )
        {
            return Orientations[ orientation ];
        }

        public static Orientation GetInverseOrientation( Orientation orientation )
        {
            if( orientation == Orientation.Null )
            {
                return Orientation.Null;
            }
            int ori = (int) orientation;
            // For example, Left (2) gives (2 + 4) % 8 = 6, which is Right. TopRight (7) gives 11 %
            // 8 = 3, which is BottomLeft.
            ori = ( ori + 4 ) % 8;
            return (Orientation) ori;
        }

        public static bool IsFloorElement( Element element )
        {
            return FloorElements.Contains( element );
        }

        public static bool IsWalkableElement( Element element )
        {
            return WalkableElements.Contains( element );
        }

        public static bool IsWalkableOrNullElement( Element element )
        {
            return element == Element.Null || WalkableElements.Contains( element );
        }

        public static bool IsWallElement( Element element )
        {
            return element == Element.Wall;
        }

        /// <summary>
        /// Cells outside the grid read as Null, so they count as deep, and so do Empty and Bridge
        /// cells. Wall and the floor kinds do not.
        /// </summary>
        public static bool IsDeep( Element element )
        {
            return element == Element.Empty || element == Element.Null || element == Element.Bridge;
        }

        public static bool IsOutOfBounds( Element[,] grid, IntVector2 position )
        {
            // x is checked against dimension 0 and y against dimension 1, which matches the
            // grid[x, y] indexing in GetElementAt.
            return position.x < 0 || position.x >= grid.GetLength( 0 ) ||
                   position.y < 0 || position.y >= grid.GetLength( 1 );
        }

        public static bool IsOutOfBounds( Element[,] grid, int x, int y )
        {
            return x < 0 || x >= grid.GetLength( 0 ) ||
                   y < 0 || y >= grid.GetLength( 1 );
        }

        public static Element GetElementAt( Element[,] grid, int x, int y )
        {
            if( IsOutOfBounds( grid, x, y ) )
            {
                // Returning Null instead of indexing means scans of neighbours at the grid edge
                // never throw. Callers can test for Null, for example with
                // IsWalkableOrNullElement.
                return Element.Null;
            }
            return grid[ x, y ];
        }

        public static Element GetElementAt( Element[,] grid, IntVector2 position )
        {
            return GetElementAt( grid, position.x, position.y );
        }

        public static Element[] GetNeighbours( Element[,] grid, IntVector2 position )
        {
            // Slot i holds the neighbour in orientation i. Neighbours that fall outside the grid
            // hold Element.Null.
            var neighbourList = new Element[ (int) Orientation.Count ];
            for( int i = 0; i < (int) Orientation.Count; ++i )
            {
                neighbourList[ i ] = GetNeighbour( grid, position, (Orientation) i );
            }
            return neighbourList;
        }

        public static Element GetNeighbour( Element[,] grid, IntVector2 position, Orientation neighbour )
        {
            // The offset is added to the position. For example, (3, 5) with Left gives (2, 5), and
            // with Top gives (3, 4).
            var neighbourPos = position + NeighbourOffsets[ (int) neighbour ];
            return GetElementAt( grid, neighbourPos );
        }

        public static IntVector2 GetNeighbourOffset( Orientation orientation )
        {
            return NeighbourOffsets[ (int) orientation ];
        }

        public static Orientation GetRandomOrientation()
        {
            var values = Enum.GetValues( typeof( Orientation ) );
            // Enum.GetValues lists the ten members in ascending order. Range(0, 8) with an int
            // upper bound excludes 8, so only indices 0 to 7 are picked, which leaves out Count
            // and Null.
            return (Orientation) values.GetValue( UnityEngine.Random.Range( 0, values.Length -2 ) );
        }

        static CommonGeneration()
        {
            FloorElements = new HashSet<Element>()
            {
                Element.Floor,
                Element.Entrance,
                Element.Exit,
            };

            WalkableElements = new HashSet<Element>()
            {
                Element.Floor,
                Element.Entrance,
                Element.Exit,
                Element.Bridge,
            };

            // The diagonals reuse the rotation of a nearby side. TopLeft and TopRight share Top's
            // 180 degrees, BottomLeft shares Bottom's 0, and BottomRight shares Right's 90.
            Orientations = new Dictionary< Orientation, Quaternion >()
            {
                { Orientation.Top, Quaternion.AngleAxis( 180.0f, Vector3.up ) },
                { Orientation.TopLeft, Quaternion.AngleAxis( 180.0f, Vector3.up ) },
                { Orientation.Left, Quaternion.AngleAxis( -90.0f, Vector3.up ) },
                { Orientation.BottomLeft, Quaternion.AngleAxis( 0.0f, Vector3.up ) },
                { Orientation.Bottom, Quaternion.AngleAxis( 0.0f, Vector3.up ) },
                { Orientation.BottomRight, Quaternion.AngleAxis( 90.0f, Vector3.up ) },
                { Orientation.Right, Quaternion.AngleAxis( 90.0f, Vector3.up ) },
                { Orientation.TopRight, Quaternion.AngleAxis( 180.0f, Vector3.up ) },
            };

            // Top is y - 1 and Bottom is y + 1. The array is sized by Count, so the initializer
            // must list exactly eight offsets, in enum order.
            NeighbourOffsets = new IntVector2[ (int) Orientation.Count ]
            {
                new IntVector2(0, -1),
                new IntVector2(-1, -1),
                new IntVector2(-1, 0),
                new IntVector2(-1, 1),
                new IntVector2(0, 1),
                new IntVector2(1, 1),
                new IntVector2(1, 0),
                new IntVector2(1, -1),
            };
        }
    }
}
