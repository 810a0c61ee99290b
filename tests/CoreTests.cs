/*
 * Tests drive Core's Game directly. Each test loads a small level string, draws a way letter by
 * letter, runs the player and checks tile flags, scores, the save file and the shop.
 * Game.GetInstance hands every test the same object, which is why parallel runs are turned off.
 * Every Load re-initializes it from a save path: a new temp file gives a fresh start, and passing
 * the same path again reads back what the earlier play wrote.
 */
using Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Level 1 (seed 2): Start (0,0), Treasure (1,2), Hint (2,2), End (4,1); its shortest way is RUURRRD.
public class CoreTests
{
    /// <summary>
    /// Two levels. Level 1 has seed 2, as OneSeedGivesTheSameMaze confirms through GetSeed.
    /// </summary>
    private const string levels = "1 5 5 2 10\n2 5 5 11 6";

    private static string NewSave() => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");

    private static Game Load(string save = null)
    {
        Game game = Game.GetInstance();
        // Upgrade lines are "id cost", so upgrade 0 costs 10 coins and upgrade 1 costs 20.
        game.Initialize(save ?? NewSave(), levels, "0 10\n1 20");
        game.LoadLevel(1);
        return game;
    }

    private static void Draw(Game game, string way)
    {
        foreach (char c in way)
        {
            // L, U and R map to their directions and any other letter to Down. Each call asks to
            // extend the drawn way by one neighbour, which Game may refuse.
            game.FlagNeighbour("LURD".IndexOf(c) switch { 0 => Direction.Left, 1 => Direction.Up, 2 => Direction.Right, _ => Direction.Down }, TileFlag.Path);
        }
    }

    private static IScore Play(Game game, string way)
    {
        game.Start();
        Draw(game, way);
        // A step of 100 units is far longer than any way here, so the player walks to wherever the
        // drawn way ends.
        game.MoveToNextWaypoint(100);
        return game.GetCurrentScore();
    }

    private static IEnumerable<ITile> Tiles(Game game)
    {
        Vector2 size = game.GetSize();
        // Row-major order: with a width of 5, index 7 is tile (2, 1).
        return Enumerable.Range(0, size.X * size.Y).Select(i => game.GetTile(i % size.X, i / size.X));
    }

    [Fact]
    public void EveryShippedLevelIsAReachableMazeWithItsSpecialTiles()
    {
        Game game = Game.GetInstance();
        game.Initialize("none.bin", File.ReadAllText("Resources/levelOverview.txt"), "");
        Assert.Equal(Enumerable.Range(1, 10), game.GetAllLevels().Select(l => l.GetId()));
        foreach (ILevel level in game.GetAllLevels())
        {
            game.LoadLevel(level.GetId());
            Vector2 size = game.GetSize();
            ITile[] tiles = Tiles(game).ToArray();
            ITile start = Assert.Single(tiles, t => t.GetTileType() == TileType.Start);
            ITile end = Assert.Single(tiles, t => t.GetTileType() == TileType.End);
            Assert.Single(tiles, t => t.GetTileType() == TileType.Treasure);
            Assert.Single(tiles, t => t.GetTileType() == TileType.Hint);
            Assert.True(start.GetLocation().X == 0 && start.GetDirections().HasFlag(Direction.Left));
            Assert.True(end.GetLocation().X == size.X - 1 && end.GetDirections().HasFlag(Direction.Right));
            Assert.All(tiles, t => Assert.Equal(TileFlag.None, t.GetFlags()));

            // every tile reachable from the Start through openings on both sides
            var reached = new HashSet<Vector2> { start.GetLocation() };
            var queue = new Queue<Vector2>(reached);
            while (queue.Count > 0)
            {
                Vector2 at = queue.Dequeue();
                foreach (var (direction, back, x, y) in new[] { (Direction.Left, Direction.Right, -1, 0), (Direction.Right, Direction.Left, 1, 0), (Direction.Up, Direction.Down, 0, 1), (Direction.Down, Direction.Up, 0, -1) })
                {
                    var next = new Vector2(at.X + x, at.Y + y);
                    if (game.GetTile(at.X, at.Y).GetDirections().HasFlag(direction) && next.X >= 0 && next.Y >= 0 && next.X < size.X && next.Y < size.Y
                        && game.GetTile(next.X, next.Y).GetDirections().HasFlag(back) && reached.Add(next))
                    {
                        queue.Enqueue(next);
                    }
                }
            }
            Assert.Equal(tiles.Length, reached.Count);
        }
    }

    [Fact]
    public void OneSeedGivesTheSameMazeAndAnUnknownLevelChangesNothing()
    {
        Game game = Load();
        var first = Tiles(game).Select(t => (t.GetDirections(), t.GetTileType())).ToList();
        IScore score = game.GetCurrentScore();
        // An unknown id leaves the loaded level and its score object untouched.
        game.LoadLevel(99);
        Assert.Same(score, game.GetCurrentScore());
        game.LoadLevel(1);
        Assert.Equal(first, Tiles(game).Select(t => (t.GetDirections(), t.GetTileType())));
        Assert.Equal(2, game.GetSeed());
        // Endless generation with seed 0 gives a 15 by 10 maze, the size EndlessGoesOn builds
        // with.
        game.Generate(0, MazeType.Endless);
        Assert.Equal(new Vector2(15, 10), game.GetSize());
    }

    [Fact]
    public void TheWayRefusesTheEdgeAWallAndATileOnIt()
    {
        Game game = Load();
        game.Start();
        // From Start (0, 0), L leaves the grid and U meets a wall. Both are refused, so the Start
        // stays the selected head.
        Draw(game, "LU");
        Assert.Equal(TileFlag.Selected, game.GetTile(0, 0).GetFlags());
        // R moves the head to (1, 0) and marks (0, 0). The L back onto that marked tile is
        // refused.
        Draw(game, "RL");
        Assert.Equal(TileFlag.Marked, game.GetTile(0, 0).GetFlags());
        Assert.Equal(TileFlag.Selected, game.GetTile(1, 0).GetFlags());
    }

    [Theory]
    [InlineData("RUURRRD", true, true, true, 1500)]
    [InlineData("RUURURRDD", false, true, true, 1300)]
    [InlineData("RULUUURRRRDDD", false, false, false, 571)]
    public void AFinishedMazeScoresItsWay(string way, bool best, bool adequate, bool chest, int total)
    {
        Game game = Load();
        var treasures = new List<TreasureType>();
        game.RegisterCollectedTreasureCallback((location, type) => treasures.Add(type));
        IScore score = Play(game, way);
        // Cleared so the shared Game does not call into this test's list later.
        game.RegisterCollectedTreasureCallback(null);
        Assert.True(game.Finished && !game.Failed && !game.Running);
        Assert.Equal((best, adequate, chest, chest ? 10 : 0, total), (score.FoundBestPath, score.FoundAdequatPath, score.FoundChest, score.FoundCoins, score.GetTotalScore()));
        Assert.Equal(chest, treasures.Contains(TreasureType.Treasure));
    }

    [Fact]
    public void ThePlayerCatchingUpWithTheHeadFailsTheMaze()
    {
        Game game = Load();
        IScore score = Play(game, "RU");
        Assert.True(game.Failed && game.Finished && !game.Running);
        Assert.Equal(0, score.GetTotalScore());
        // The way ends at (1, 1), where the player catches the head, and the run fails with
        // nothing scored.
        Assert.Equal(new Vector2d(1, 1), game.GetPlayerLocation());
    }

    [Fact]
    public void PauseStopsThePlayerAndTheDrawing()
    {
        Game game = Load();
        game.Start();
        Draw(game, "RUU");
        game.MoveToNextWaypoint(0.5f);
        game.TogglePause();
        game.MoveToNextWaypoint(1);
        Draw(game, "R");
        // The player went 0.5 before the pause. The paused move and the paused R did nothing, so
        // (1, 2) is still the selected head.
        Assert.Equal(new Vector2d(0.5, 0), game.GetPlayerLocation());
        Assert.Equal(TileFlag.Selected, game.GetTile(1, 2).GetFlags());
        game.TogglePause();
        game.MoveToNextWaypoint(1);
        // From 0.5 the player goes one more unit: 0.5 reaches (1, 0), then 0.5 up gives (1, 0.5).
        Assert.Equal(new Vector2d(1, 0.5), game.GetPlayerLocation());
    }

    [Fact]
    public void TheHintTileShowsTheNextTilesOfTheShortestWay()
    {
        Game game = Load();
        game.Start();
        Draw(game, "RUURR");
        // Four units bring the player from (0, 0) to the hint at (2, 2). The head is at (3, 2), so
        // the next tiles of the shortest way, (4, 2) then (4, 1), get the Hint flag.
        game.MoveToNextWaypoint(4);
        Assert.Equal(TileFlag.Hint, game.GetTile(4, 2).GetFlags());
        Assert.Equal(TileFlag.Hint, game.GetTile(4, 1).GetFlags());
    }

    [Fact]
    public void AStarUnlocksTheNextLevelAndTheSaveFileKeepsScores()
    {
        string save = NewSave();
        Game game = Load(save);
        // The 571-point run leaves level 2 locked. Solving level 1 then raises the kept score to
        // one 1500 entry, with chest and coins, and unlocks it.
        Play(game, "RULUUURRRRDDD");
        Assert.False(game.GetAllLevels().Last().Unlocked());
        game.LoadLevel(1);
        game.Start();
        game.Solve();
        game.MoveToNextWaypoint(100);
        Load(save);
        Assert.True(game.GetAllLevels().Last().Unlocked());
        Assert.Equal(1500, Assert.Single(game.GetScores()).GetTotalScore());
        Assert.True(game.FoundChestInLevel(1));
        Assert.Equal(10, game.FoundCoinsInLevel(1));
    }

    [Fact]
    public void TheShopSellsOnlyWhatTheCoinsPayForAndKeepsIt()
    {
        string save = NewSave();
        Game game = Load(save);
        // With 0 coins even the 10-coin upgrade is refused.
        game.UnlockUpgrade(0);
        Assert.Empty(game.GetUpgrades());
        Play(game, "RUURRRD");
        // The best run pays 10 coins. Upgrade 1 at 20 is refused and upgrade 0 at 10 spends them
        // all, which the reload reads back.
        game.UnlockUpgrade(1);
        game.UnlockUpgrade(0);
        Assert.Equal(0, game.GetCoins());
        Load(save);
        Assert.Equal(0, Assert.Single(game.GetUpgrades()).Id);
        Assert.Equal(0, game.GetCoins());
    }

    [Fact]
    public void OnlyAnOwnedUpgradeIsSelectedAndPathShowsTheWayAtStart()
    {
        string save = NewSave();
        Game game = Load(save);
        Play(game, "RUURRRD");
        game.UnlockUpgrade(0);
        // Upgrade 1 is not owned, so selecting it shows no hints. Owned upgrade 0 flags the 7
        // tiles of the shortest way's steps at Start.
        game.SelectUpgrade(1);
        game.LoadLevel(1);
        game.Start();
        Assert.DoesNotContain(Tiles(game), t => t.GetFlags() == TileFlag.Hint);
        game.SelectUpgrade(0);
        game.LoadLevel(1);
        game.Start();
        Assert.Equal(7, Tiles(game).Count(t => t.GetFlags() == TileFlag.Hint));
    }
}
