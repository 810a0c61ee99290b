namespace Core;

public enum UpgradeTypes
{
    Path, FMax
}

public interface IUpgrade
{
    int Id { get; }
}

// One line of the upgrade overview: id cost.
public class Upgrade : IUpgrade
{
    internal readonly int Cost;

    internal Upgrade(int[] values)
    {
        Id = values[0];
        Cost = values[1];
    }

    public int Id { get; }
}
