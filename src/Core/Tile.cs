/*
 * A Tile is one grid cell with a fixed location and mutable open sides, type and display flags,
 * which Maze and Game set and the UI reads through ITile.
 */
namespace Core;

public interface ITile
{
    Direction GetDirections();
    TileFlag GetFlags();
    TileType GetTileType();
    Vector2 GetLocation();
}

public class Tile : ITile
{
    private readonly Vector2 location;
    /// <summary>
    /// A bit set of Direction values, one bit per open side.
    /// </summary>
    internal Direction Directions;
    internal TileFlag Flags;
    internal TileType Type;

    internal Tile(int x, int y)
    {
        location = new Vector2(x, y);
    }

    public Direction GetDirections() => Directions;

    public TileFlag GetFlags() => Flags;

    public TileType GetTileType() => Type;

    public Vector2 GetLocation() => location;
}
