/*
 * Runs the example program as a separate dotnet process with the test's own save folder. The test
 * writes typed commands to its standard input, then closes it so the command loop ends. Assertions
 * match the lines that Show prints. Each xUnit test gets a new class instance and so a new folder.
 * EndlessGoesOn also rebuilds the printed maze seed in Core to know which way to swipe.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using Core;
using Xunit;

// The start (example/) as a player types it, each in a new save folder.
public class ProgramTests
{
    /// <summary>
    /// World points of Level 1's shortest way, RUURRRD, starting at (0, 0).
    /// </summary>
    private const string level1 = "swipe 0 0 1 0 1 1 1 2 2 2 3 2 4 2 4 1";
    private readonly string save = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    private Process Start()
    {
        var start = new ProcessStartInfo("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "Example.dll"), save })
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        return Process.Start(start);
    }

    private string Run(params string[] commands)
    {
        using Process process = Start();
        commands.ToList().ForEach(process.StandardInput.WriteLine);
        process.StandardInput.Close();
        // Reading all output before waiting keeps the child from blocking on a full output pipe.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    private string Settings() => File.ReadAllText(Path.Combine(save, "settings.txt"));

    [Fact]
    public void StartUpShowsTheMenuInTheSettingsLanguageAndWritesSettings()
    {
        Assert.Contains("NormalModeButton (0, 0) isShown\n  Text (0, 0) \"Normal\"", Run("show"));
        // Start-up writes "1\n1\n1". Changing the first line to 0 switches the menu text to
        // German, as the "Bestenliste" check shows.
        Assert.Equal("1\n1\n1", Settings());
        File.WriteAllText(Path.Combine(save, "settings.txt"), "0\n1\n1");
        Assert.Contains("Text (0, 0) \"Bestenliste\"", Run("show HighscoresModeButton"));
    }

    [Fact]
    public void NormalShowsTheFirstLevelUnlockedAndASwipeTurnsThePage()
    {
        // A finger dragged one world unit up, from (0, 0) to (0, 1), turns to Levels2, whose true
        // Levels2 parameter Show then prints.
        string output = Run("click NormalModeButton", "show Levels1", "swipe 0 0 0 1", "show Levels2");
        Assert.Contains("  Level1 (0, 0)\n", output);
        Assert.Contains("  Level2 (0, 0) disabled", output);
        Assert.Contains("Levels2 (0, 0) Levels2", output);
    }

    [Fact]
    public void DrawingLevel1sWayToTheEndGivesThreeStarsAndUnlocksLevel2()
    {
        // "wait 12" is 600 frames, enough for the player to finish. Tiles print as their
        // directions, and a turned one shows "turned 90".
        string output = Run("click NormalModeButton", "click Level1", "show Tiles", level1, "wait 12", "show Canvas", "click MenuButton", "click NormalModeButton", "show Level2");
        Assert.Contains("  Up, Right (0, 1) turned 90\n", output);
        Assert.Contains("  Left, Up (1, 0)\n", output);
        Assert.Contains("  Star3 (0, 0)", output);
        Assert.Contains("Level2 (0, 0)\n", output);
    }

    [Fact]
    public void DrawingNothingDies()
    {
        // With nothing drawn the player dies within 4 seconds. The Score Screen then has no stars
        // and a disabled NextLevelButton.
        string output = Run("click NormalModeButton", "click Level1", "wait 4", "show Canvas", "click NextLevelButton");
        Assert.Contains("WinText (0, 0) \"You died!\"", output);
        Assert.Contains("NextLevelButton is disabled", output);
        Assert.DoesNotContain("Star1", output);
    }

    [Fact]
    public void ThePauseMenuStopsThePlayerAndRetriesOrReturnsToTheMenu()
    {
        string output = Run("click NormalModeButton", "click Level1", level1, "wait 4", "click PauseButton", "show Player", "wait 2", "show Player",
            "click RetryLevelButton", "show Player", "click PauseButton", "click MenuButton", "show NormalModeButton");
        // The two paused shows print the same Player line. After RetryLevel the player is back at
        // (0, 0).
        MatchCollection players = Regex.Matches(output, "Player .*");
        Assert.Equal(players[0].Value, players[1].Value);
        Assert.StartsWith("Player (0, 0)", players[2].Value);
        Assert.Contains("NormalModeButton (0, 0) isShown", output);
    }

    [Fact]
    public void EndlessGoesOnAfterEachEndAndEndsOnDeath()
    {
        using Process process = Start();
        process.StandardInput.WriteLine("click EndlessModeButton");
        string line;
        // The last word of the seed line is the seed of the endless maze.
        while (!(line = process.StandardOutput.ReadLine()).Contains("made from seed"))
        {
        }

        // the same maze drawn by Core's own solver
        Game game = Game.GetInstance();
        // A one-level string with size 15 by 10 and that seed rebuilds the same maze, and the
        // tile-changed callback records the order in which Solve visits tiles.
        game.Initialize("none.bin", "1 15 10 " + line.Split(' ').Last() + " 0", "");
        game.LoadLevel(1);
        var way = new List<Vector2>();
        game.RegisterTileChangedCallback(tile => way.Add(tile.GetLocation()));
        game.Start();
        game.Solve();
        game.RegisterTileChangedCallback(null);
        // Only every other recorded location is sent as a swipe point.
        process.StandardInput.WriteLine("swipe " + string.Join(" ", way.Where((_, i) => i % 2 == 0).Select(l => l.X + " " + l.Y)));
        // 80 seconds is 4000 frames: the first maze ends, a new one is built, and the player dies
        // on it, undrawn.
        process.StandardInput.WriteLine("wait 80");
        process.StandardInput.WriteLine("show Canvas");
        process.StandardInput.WriteLine("click RetryLevelButton");
        process.StandardInput.Close();
        string output = process.StandardOutput.ReadToEnd();
        Assert.Contains("building new maze", output);
        Assert.Contains("WinText (0, 0) \"You died!\"", output);
        Assert.Contains("RetryLevelButton is disabled", output);
    }

    [Fact]
    public void TheShopShowsTheCoinsAndBuysAnUpgrade()
    {
        string output = Run("click NormalModeButton", "click Level1", level1, "wait 12", "click MenuButton", "click ShopButton", "show ShopButtonOne",
            "click ShopButtonOne", "click ShopBackButton", "click ShopButton", "show ShopButtonOne", "click ShopBackButton", "click NormalModeButton", "show UpgradeOneButton");
        // The shop shows 10 coins after the level and 0 after buying upgrade one, which then
        // appears as UpgradeOneButton in level selection.
        Assert.Contains("Text (0, 0) \"10\"", output);
        Assert.Contains("Text (0, 0) \"0\"", output);
        Assert.Contains("UpgradeOneButton (0, 0) isShown", output);
    }

    [Fact]
    public void OptionsSwitchMusicSoundAndLanguageAndQuitSavesThem()
    {
        Directory.CreateDirectory(save);
        File.WriteAllText(Path.Combine(save, "settings.txt"), "0\n1\n1");
        // Settings start as "0\n1\n1". The first show proves music stopped, sound off and English
        // chosen. QuitButton writes "1\n1\n1", and the single MusicOffToggle shows that the show
        // after quitting printed nothing.
        string output = Run("click OptionsModeButton", "click MusicOnToggle", "click SoundOnToggle", "click DeButton", "show", "click QuitButton", "show");
        Assert.DoesNotContain("playing", output);
        Assert.Contains("SoundOffToggle (0, 0) isShown", output);
        Assert.Contains("EnButton (0, 0) isShown", output);
        Assert.Contains("\"Highscores\"", output);
        Assert.Equal("1\n1\n1", Settings());
        Assert.Single(Regex.Matches(output, "MusicOffToggle"));
    }

    [Fact]
    public void HighscoresListTheLevelPlayed()
    {
        string output = Run("click NormalModeButton", "click Level1", level1, "wait 12", "click MenuButton", "click HighscoresModeButton", "show HighscoresPanel");
        Assert.Contains("\"Level: 1 - Score: 1500 - Chest: True - Coins: 10\"", output);
    }

    [Fact]
    public void CreditsAndEachBackReturnToTheMainMenu()
    {
        string[] pairs = { "NormalModeButton NormalBackButton", "ShopButton ShopBackButton", "OptionsModeButton OptionsBackButton", "HighscoresModeButton HighscoresBackButton", "CreditsButton CreditsBackButton" };
        // Each pair opens one menu and goes back, so QuitButton is shown five times. CreditsPanel
        // appears only while credits are open.
        string output = Run(pairs.SelectMany(pair => new[] { "click " + pair.Split(' ')[0], "show CreditsPanel", "click " + pair.Split(' ')[1], "show QuitButton" }).ToArray());
        Assert.Equal(5, Regex.Matches(output, "QuitButton \\(0, 0\\) isShown").Count);
        Assert.Single(Regex.Matches(output, "CreditsPanel \\(0, 0\\) isShown"));
    }
}
