/*
 * Score holds one attempt's result, filled in by Game and read through IScore, while Write and
 * Read store it as a fixed sequence of fields in the save file.
 */
namespace Core;

public interface IScore
{
    bool FoundChest { get; }
    bool Failed { get; }
    double TimeNeeded { get; }
    int FoundCoins { get; }
    bool FoundBestPath { get; }
    bool FoundAdequatPath { get; }
    int GetLevelId();
    int GetTotalScore();
}

public class Score : IScore
{
    /// <summary>
    /// Game sets these directly, and IScore exposes them only through GetLevelId and GetTotalScore.
    /// </summary>
    internal int LevelId;
    internal int TotalScore;

    public bool FoundChest { get; internal set; }
    public bool Failed { get; internal set; }
    public double TimeNeeded { get; internal set; }
    public int FoundCoins { get; internal set; }
    public bool FoundBestPath { get; internal set; }
    public bool FoundAdequatPath { get; internal set; }

    public int GetLevelId() => LevelId;

    public int GetTotalScore() => TotalScore;

    /// <summary>
    /// The field order and types must match Read exactly, and Failed is not written, so loaded
    /// scores read Failed as false.
    /// </summary>
    internal void Write(BinaryWriter writer)
    {
        writer.Write(LevelId);
        writer.Write(TotalScore);
        writer.Write(FoundChest);
        writer.Write(TimeNeeded);
        writer.Write(FoundCoins);
        writer.Write(FoundBestPath);
        writer.Write(FoundAdequatPath);
    }

    internal static Score Read(BinaryReader reader)
    {
        return new Score
        {
            LevelId = reader.ReadInt32(),
            TotalScore = reader.ReadInt32(),
            FoundChest = reader.ReadBoolean(),
            TimeNeeded = reader.ReadDouble(),
            FoundCoins = reader.ReadInt32(),
            FoundBestPath = reader.ReadBoolean(),
            FoundAdequatPath = reader.ReadBoolean()
        };
    }
}
