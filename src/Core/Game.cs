/*
 * Game runs one maze session at a time and keeps the save data, shared through the lazily created
 * instance from GetInstance. Initialize parses the level and upgrade overviews and reads owned
 * upgrades and scores from the binary save file. LoadLevel, Generate or ContinueLevel then build a
 * Maze, and Start resets the drawn route to the maze's start tile. FlagNeighbour extends that
 * route from its head, while MoveToNextWaypoint walks the player along it each frame, calling
 * Reach for each tile passed and Stop when the player catches up with the head. Tile, treasure,
 * direction and new-maze changes go out through the registered callbacks, and each of them may be
 * left unset.
 */
namespace Core;

public class Game
{
    /// <summary>
    /// Created on the first GetInstance call and returned by every later one.
    /// </summary>
    private static Game instance;

    private Action<string> logger;
    private Action<ITile> tileChanged;
    private Action<IEnumerable<ITile>> newMazeGenerated;
    private Action<Vector2, TreasureType> collectedTreasure;
    private Action<Direction, Direction> changedDirection;

    private string saveGamePath;
    private List<Level> levels = new List<Level>();
    private List<Upgrade> upgrades = new List<Upgrade>();
    private List<Score> attempts = new List<Score>();
    /// <summary>
    /// Positions in the upgrades list, not Upgrade ids, and they are saved that way, so reordering
    /// the upgrade overview changes which upgrades an existing save refers to.
    /// </summary>
    private List<int> ownedUpgrades = new List<int>();
    /// <summary>
    /// A value of -1 means no upgrade is selected, and IsSelected checks for it before indexing.
    /// </summary>
    private int selectedUpgrade = -1;

    private Maze maze;
    private MazeType mazeType;
    private int coins;
    private Score currentScore;
    /// <summary>
    /// The route drawn by the player, starting at maze.Start, in which each later tile is an open
    /// neighbour of the one before and no tile repeats.
    /// </summary>
    private List<Tile> way;
    /// <summary>
    /// A fractional index into way: the integer part is the last tile reached, and the fraction is
    /// how far the player is toward the next tile.
    /// </summary>
    private double progress;
    private Direction facing;
    private float speed = 1f;
    private bool slow;
    private bool paused;

    public GameMode Mode { get; private set; }
    public bool Running { get; private set; }
    public bool Finished { get; private set; }
    public bool Failed { get; private set; }

    public static Game GetInstance()
    {
        return instance ?? (instance = new Game());
    }

    public void RegisterLogger(Action<string> logger) => this.logger = logger;

    public void RegisterTileChangedCallback(Action<ITile> callback) => tileChanged = callback;

    public void RegisterNewMazeGeneratedCallback(Action<IEnumerable<ITile>> callback) => newMazeGenerated = callback;

    public void RegisterCollectedTreasureCallback(Action<Vector2, TreasureType> callback) => collectedTreasure = callback;

    public void RegisterChangedDirectionCallback(Action<Direction, Direction> callback) => changedDirection = callback;

    public void Initialize(string saveGamePath, string levelOverview, string upgradeOverview)
    {
        this.saveGamePath = saveGamePath;
        // Each level's unlock callback captures its position i and is evaluated later, so it
        // reflects scores recorded after Initialize.
        levels = Parse(levelOverview).Select((values, i) => new Level(values, () => IsUnlocked(i))).ToList();
        upgrades = Parse(upgradeOverview).Select(values => new Upgrade(values)).ToList();
        // These lists are reset so that a second Initialize starts from the file alone instead of
        // adding to earlier state.
        attempts = new List<Score>();
        ownedUpgrades = new List<int>();
        selectedUpgrade = -1;
        if (File.Exists(saveGamePath))
        {
            using (var reader = new BinaryReader(File.OpenRead(saveGamePath)))
            {
                // The save layout is a count of owned upgrades, then those ints, then a count of
                // scores, then each Score record, and it must stay in step with Save; a count of
                // zero or less reads nothing.
                for (int i = reader.ReadInt32(); i > 0; i--)
                {
                    ownedUpgrades.Add(reader.ReadInt32());
                }
                for (int i = reader.ReadInt32(); i > 0; i--)
                {
                    attempts.Add(Score.Read(reader));
                }
            }
        }
        Log(string.Format("{0} levels, {1} upgrades, {2} scores loaded", levels.Count, upgrades.Count, attempts.Count));
    }

    public IEnumerable<ILevel> GetAllLevels() => levels;

    public void SetGameMode(GameMode mode) => Mode = mode;

    public void LoadLevel(int id)
    {
        Log("loading level " + id);
        Generate(id, MazeType.Normal);
    }

    public void Generate(int levelId, MazeType type)
    {
        Level level = levels.Find(l => l.GetId() == levelId);
        if (type == MazeType.Endless)
        {
            // Endless ignores the level table, building a fixed 15 by 10 maze with a fresh random
            // seed and no coins, even for an unknown id.
            Build(levelId, type, 15, 10, new Random().Next(), 0);
        }
        else if (level == null)
        {
            Log("unknown level id " + levelId);
        }
        else
        {
            Build(levelId, type, level.Width, level.Height, level.Seed, level.Coins);
        }
    }

    public void ContinueLevel(int width, int height)
    {
        // This keeps the level id, maze type and coins of the previous build but takes a new seed,
        // so it needs an earlier Build. It also replaces currentScore, so time and score restart.
        // way still holds tiles of the old maze until Start is called again.
        Build(currentScore.GetLevelId(), mazeType, width, height, new Random().Next(), coins);
        // Only ContinueLevel raises newMazeGenerated; Generate does not.
        newMazeGenerated?.Invoke(maze.GetTiles());
    }

    public Vector2 GetSize() => new Vector2(maze.Width, maze.Height);

    public ITile GetTile(int x, int y) => maze.GetTile(x, y);

    /// <summary>
    /// Returns 0 before any maze has been built.
    /// </summary>
    public int GetSeed() => maze?.Seed ?? 0;

    public void Start()
    {
        way = new List<Tile> { maze.Start };
        progress = 0;
        facing = Direction.Right;
        paused = false;
        Running = true;
        Finished = false;
        Failed = false;
        // When this upgrade is selected, MoveToNextWaypoint advances at half speed.
        slow = IsSelected(UpgradeTypes.FMax);
        SetFlag(maze.Start, TileFlag.Selected);
        if (IsSelected(UpgradeTypes.Path))
        {
            // The shortest way from Start avoids only Start itself and ends at End, and every tile
            // on it is flagged as a hint, including End.
            maze.GetShortestWay(maze.Start, way).ForEach(tile => SetFlag(tile, TileFlag.Hint));
        }
    }

    public void FlagNeighbour(Direction direction, TileFlag flag)
    {
        // Finished also blocks this call once End has been drawn, even though the player keeps
        // walking until Stop.
        if (!Running || Finished || paused)
        {
            return;
        }
        Tile head = way[way.Count - 1];
        Tile next = maze.GetNeighbour(head, direction);
        // next is null unless both tiles are open toward each other, and the Contains check stops
        // the route from stepping back onto itself.
        if (next != null && !way.Contains(next))
        {
            way.Add(next);
            SetFlag(head, TileFlag.Marked);
            SetFlag(next, TileFlag.Selected);
            Finished = next == maze.End;
        }
    }

    public void MoveToNextWaypoint(float deltaTime)
    {
        if (!Running || paused)
        {
            return;
        }
        // Time keeps counting while the player walks the remaining route after End has been drawn.
        currentScore.TimeNeeded += deltaTime;
        int head = way.Count - 1;
        // The advance is clamped so the player never passes the last drawn tile; for example,
        // progress 2.4 at speed 1 with slow and deltaTime 0.5 gives 2.4 + 0.25 = 2.65.
        double target = Math.Min(progress + (slow ? speed / 2 : speed) * deltaTime, head);
        // Reach runs for each tile whose index the integer part crosses, so going from 2.4 to 3.1
        // reaches way[3] only. Index 0, the start tile, is never reached.
        for (int i = (int)progress + 1; i <= (int)target; i++)
        {
            Reach(way[i]);
        }
        progress = target;
        // When the player catches up with the head, the run ends, and it fails unless the head is
        // End, so the route has to be drawn ahead of the walk.
        if (progress >= head)
        {
            Stop(way[head] != maze.End);
            return;
        }

        // This is the direction of the step currently being walked, and the callback receives the
        // old direction first, then the new one.
        Direction direction = Maze.GetDirection(way[(int)progress], way[(int)progress + 1]);
        if (direction != facing)
        {
            changedDirection?.Invoke(facing, direction);
            facing = direction;
        }
    }

    public Vector2d GetPlayerLocation()
    {
        int i = (int)progress;
        Vector2 from = way[i].GetLocation();
        // The Min clamp covers standing on the last tile, where there is no next tile to head
        // toward.
        Vector2 to = way[Math.Min(i + 1, way.Count - 1)].GetLocation();
        double part = progress - i;
        // For example, progress 1.25 between (3,2) and (4,2) gives (3.25, 2).
        return new Vector2d(from.X + (to.X - from.X) * part, from.Y + (to.Y - from.Y) * part);
    }

    public void SetPlayerMovementSpeed(float speed) => this.speed = speed;

    /// <summary>
    /// While paused, both route drawing and movement are ignored, and Start clears the pause.
    /// </summary>
    public void TogglePause() => paused = !paused;

    public void Solve()
    {
        // The shortest way from the head avoiding the route is computed once, and each
        // FlagNeighbour call appends its next tile, so the route is drawn through to End when
        // there is such a way.
        foreach (Tile tile in maze.GetShortestWay(way[way.Count - 1], way))
        {
            FlagNeighbour(Maze.GetDirection(way[way.Count - 1], tile), TileFlag.Path);
        }
    }

    public IScore GetCurrentScore() => currentScore;

    public IEnumerable<IScore> GetScores()
    {
        // This keeps the best attempt per level id, in ascending id order; the sort is stable, so
        // on equal scores the earliest stored attempt wins.
        return attempts.GroupBy(a => a.LevelId).OrderBy(g => g.Key).Select(g => g.OrderByDescending(a => a.TotalScore).First());
    }

    public bool FoundChestInLevel(int id) => attempts.Any(a => a.LevelId == id && a.FoundChest);

    /// <summary>
    /// DefaultIfEmpty makes a level with no attempts count as 0 coins.
    /// </summary>
    public int FoundCoinsInLevel(int id) => attempts.Where(a => a.LevelId == id).Select(a => a.FoundCoins).DefaultIfEmpty().Max();

    public int GetCoins()
    {
        // Coins are not stored but derived: the best coin count of each level in the overview is
        // summed, then each owned upgrade's cost is subtracted. For example, bests of 3 and 5 with
        // one upgrade costing 4 give 4.
        return levels.Sum(l => FoundCoinsInLevel(l.GetId())) - ownedUpgrades.Sum(i => upgrades[i].Cost);
    }

    public void UnlockUpgrade(int index)
    {
        // An owned or unaffordable upgrade changes nothing and is not saved.
        if (ownedUpgrades.Contains(index) || GetCoins() < upgrades[index].Cost)
        {
            Log("upgrade " + index + " already owned or too expensive");
            return;
        }
        ownedUpgrades.Add(index);
        // A purchase is written to disk at once.
        Save();
        Log("upgrade " + index + " bought");
    }

    public IEnumerable<IUpgrade> GetUpgrades() => ownedUpgrades.Select(i => upgrades[i]);

    public void SelectUpgrade(int index)
    {
        if (!ownedUpgrades.Contains(index))
        {
            Log("upgrade " + index + " not owned");
            return;
        }
        // The selection lives only in memory, because Save writes just owned upgrades and scores.
        selectedUpgrade = index;
        Log("upgrade " + index + " selected");
    }

    private static IEnumerable<int[]> Parse(string overview)
    {
        // Blank lines are skipped, and every other line must hold space-separated integers, or
        // int.Parse throws.
        return overview.Split('\n')
            .Where(line => line.Trim().Length > 0)
            .Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray());
    }

    private bool IsUnlocked(int index)
    {
        // The first level is always open, and a later one opens once any stored attempt of the
        // level just before it in overview order found the chest or an adequate path.
        return index == 0 || attempts.Any(a => a.LevelId == levels[index - 1].GetId() && (a.FoundChest || a.FoundAdequatPath));
    }

    private bool IsSelected(UpgradeTypes type)
    {
        // This compares the upgrade's overview Id with the enum's ordinal, where Path is 0 and
        // FMax is 1.
        return selectedUpgrade >= 0 && upgrades[selectedUpgrade].Id == (int)type;
    }

    private void Build(int levelId, MazeType type, int width, int height, int seed, int coins)
    {
        maze = new Maze(width, height, seed);
        mazeType = type;
        this.coins = coins;
        // A fresh Score comes with every build, and Stop stores it only for Normal mazes.
        currentScore = new Score { LevelId = levelId };
        Log(string.Format("maze {0}x{1} made from seed {2}", width, height, seed));
    }

    private void Reach(Tile tile)
    {
        SetFlag(tile, TileFlag.Walked);
        if (tile.Type == TileType.Treasure)
        {
            currentScore.FoundChest = true;
            // The level's coins count only when its chest is reached; endless builds carry 0.
            currentScore.FoundCoins = coins;
            collectedTreasure?.Invoke(tile.GetLocation(), TreasureType.Treasure);
        }
        else if (tile.Type == TileType.Hint)
        {
            collectedTreasure?.Invoke(tile.GetLocation(), TreasureType.Hint);
            // Up to three next tiles of the shortest way from the route's head, not from the
            // player, are flagged as hints.
            maze.GetShortestWay(way[way.Count - 1], way).Take(3).ToList().ForEach(hint => SetFlag(hint, TileFlag.Hint));
        }
    }

    private void Stop(bool failed)
    {
        Running = false;
        Finished = true;
        Failed = failed;
        currentScore.Failed = failed;
        if (failed)
        {
            Log("maze failed");
            return;
        }
        // GetShortestWay leaves out its starting tile, so +1 makes this a tile count comparable
        // with way.Count.
        int shortest = maze.GetShortestWay(maze.Start, new List<Tile>()).Count + 1;
        currentScore.FoundBestPath = way.Count <= shortest;
        currentScore.FoundAdequatPath = way.Count * 2 <= shortest * 3;
        // For example, a shortest way of 10 tiles and a route of 12 give FoundBestPath false and
        // adequate true (24 <= 30), with a score of 1000 * 10 / 12 = 833 by integer division, plus
        // 500 for the chest.
        currentScore.TotalScore = 1000 * shortest / way.Count + (currentScore.FoundChest ? 500 : 0);
        Log("maze finished with score " + currentScore.TotalScore);
        // Endless runs are neither stored nor saved.
        if (mazeType == MazeType.Normal)
        {
            attempts.Add(currentScore);
            Save();
        }
    }

    private void Save()
    {
        // File.Create overwrites the whole file, in the layout that Initialize reads.
        using (var writer = new BinaryWriter(File.Create(saveGamePath)))
        {
            writer.Write(ownedUpgrades.Count);
            ownedUpgrades.ForEach(writer.Write);
            writer.Write(attempts.Count);
            attempts.ForEach(score => score.Write(writer));
        }
    }

    private void SetFlag(Tile tile, TileFlag flag)
    {
        // Flags are replaced, not combined, so the last flag set wins; for example, Walked
        // replaces Selected.
        tile.Flags = flag;
        tileChanged?.Invoke(tile);
    }

    private void Log(string message)
    {
        logger?.Invoke(message);
    }
}
