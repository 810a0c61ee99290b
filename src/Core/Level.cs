/*
 * Level reads the fields of one parsed level line by position in its int array, while unlocking is
 * decided by a callback supplied by its creator.
 */
namespace Core;

public interface ILevel
{
    int GetId();
    bool Unlocked();
}

// One line of the level overview: id width height seed coins.
public class Level : ILevel
{
    private readonly int[] values;
    private readonly Func<bool> unlocked;

    internal Level(int[] values, Func<bool> unlocked)
    {
        this.values = values;
        this.unlocked = unlocked;
    }

    internal int Width => values[1];

    internal int Height => values[2];

    internal int Seed => values[3];

    internal int Coins => values[4];

    public int GetId() => values[0];

    /// <summary>
    /// The callback is evaluated on every call.
    /// </summary>
    public bool Unlocked() => unlocked();
}
