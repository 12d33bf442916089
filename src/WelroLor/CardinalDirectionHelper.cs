/*
 * Maps the four cardinal directions and a Null marker to their opposites, and classifies a room
 * tile by the edge it sits on.
 */
using System.Collections.Generic;

namespace WelroLor
{
    public class CardinalDirectionHelper
    {
        public enum CardinalDirections
        { Top, Right, Bottom, Left, Null = int.MaxValue }

        /// <summary>
        /// Filled once by the static constructor with all five values, with Null mapping to itself.
        /// </summary>
        public static Dictionary<CardinalDirections, CardinalDirections> s_invertDirections;

        static CardinalDirectionHelper()
        {
            s_invertDirections = new Dictionary<CardinalDirections, CardinalDirections>();
            s_invertDirections.Add(CardinalDirections.Top, CardinalDirections.Bottom);
            s_invertDirections.Add(CardinalDirections.Right, CardinalDirections.Left);
            s_invertDirections.Add(CardinalDirections.Bottom, CardinalDirections.Top);
            s_invertDirections.Add(CardinalDirections.Left, CardinalDirections.Right);
            s_invertDirections.Add(CardinalDirections.Null, CardinalDirections.Null);
        }

        static public CardinalDirections InvertDirection(CardinalDirections direction)
        {
            // A value outside the five entries, such as an int cast to the enum, throws
            // KeyNotFoundException.
            return s_invertDirections[direction];
        }

        public static CardinalDirections FindDirection(MightyRoom room, IntVector2 tileIndex)
        {
            CardinalDirections direction = CardinalDirections.Null;
            // x is tested against the first and last row before y is checked, so corner tiles get
            // Top or Bottom. In a 5 by 5 room, (0,0) is Top, (4,4) is Bottom, (2,0) is Right and
            // (2,2) is Null.
            if (tileIndex.x == 0)
            {
                direction = CardinalDirections.Top;
            }
            else if (tileIndex.x == (room.Size.x - 1))
            {
                direction = CardinalDirections.Bottom;
            }
            else if (tileIndex.y == 0)
            {
                direction = CardinalDirections.Right;
            }
            else if (tileIndex.y == (room.Size.y - 1))
            {
                direction = CardinalDirections.Left;
            }

            return direction;
        }
    }
}
