/*
 * Shared value types and enums used by the core and its callers.
 */
namespace Core;

public record struct Vector2(int X, int Y);

public record struct Vector2d(double X, double Y);

public enum TileType
{
    Normal, Start, End, Treasure, Hint
}

public enum TileFlag
{
    None, Marked, Selected, Hint, Walked, Path
}

public enum GameMode
{
    Normal, Dark, Endless
}

public enum MazeType
{
    Normal, Endless
}

public enum TreasureType
{
    Treasure, Hint
}

/// <summary>
/// Marked as flags so one value can hold all of a tile's open sides, with one bit each.
/// </summary>
[Flags]
public enum Direction
{
    Left = 1,
    Up = 2,
    Right = 4,
    Down = 8
}

public static class DirectionExtensions
{
    public static int Count(this Direction direction)
    {
        // Counts the open sides; for example, Left|Up gives 2.
        return System.Numerics.BitOperations.PopCount((uint)direction);
    }

    public static bool Opposites(this Direction direction)
    {
        // True only for exactly Left|Right or Up|Down.
        return direction == (Direction.Left | Direction.Right) || direction == (Direction.Up | Direction.Down);
    }
}
