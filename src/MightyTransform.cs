/*
 * Serializable local position, rotation and scale, extended by MightyTileTransform with an integer
 * tile index. The copy constructors duplicate every field.
 */
using UnityEngine;

[System.Serializable]
public class MightyTransform
{
    public Vector3 LocalPosition = Vector3.zero;
    public Quaternion LocalOrientation = Quaternion.identity;
    public Vector3 LocalScale = Vector3.one;

    public MightyTransform()
    {
    }

    /// <summary>
    /// Vector3 and Quaternion are structs, so the copy shares no state with other.
    /// </summary>
    public MightyTransform(MightyTransform other)
    {
        LocalPosition = other.LocalPosition;
        LocalOrientation = other.LocalOrientation;
        LocalScale = other.LocalScale;
    }
}

[System.Serializable]
public class MightyTileTransform : MightyTransform
{
    public IntVector2 TileIndex = new IntVector2(0, 0);

    public MightyTileTransform()
    {
    }

    /// <summary>
    /// Only the tile index is set here, and position, orientation and scale keep their defaults.
    /// </summary>
    public MightyTileTransform(IntVector2 tileIndex)
    {
        TileIndex = new IntVector2(tileIndex.x, tileIndex.y);
    }

    public MightyTileTransform(IntVector2 tileIndex, Quaternion orientation)
    {
        TileIndex = new IntVector2(tileIndex.x, tileIndex.y);
        LocalOrientation = orientation;
    }

    public MightyTileTransform(MightyTileTransform other) : base(other)
    {
        TileIndex = new IntVector2(other.TileIndex.x, other.TileIndex.y);
    }

    public override string ToString()
    {
        // Prints just the tile index and leaves out position, orientation and scale.
        return string.Format("{0}", TileIndex);
    }
}
