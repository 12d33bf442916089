using System;

/// <summary>
/// Index of a grid cell. A class, so that "no cell" can be null; two cells are equal when their
/// coordinates are.
/// </summary>
[Serializable]
public class IntVector2
{
    public int x;

    public int y;

    public static IntVector2 One { get { return new IntVector2(1, 1); } }

    public IntVector2()
    {
    }

    public IntVector2(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public static IntVector2 operator +(IntVector2 a, IntVector2 b)
    {
        return new IntVector2(a.x + b.x, a.y + b.y);
    }

    public static bool operator ==(IntVector2 a, IntVector2 b)
    {
        if (ReferenceEquals(a, b))
        {
            return true;
        }

        if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
        {
            return false;
        }

        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(IntVector2 a, IntVector2 b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return this == (obj as IntVector2);
    }

    public override int GetHashCode()
    {
        return (x * 397) ^ y;
    }

    public override string ToString()
    {
        return "(" + x + ", " + y + ")";
    }
}
