/*
 * Turns the Core Game model into Unity scene objects and moves the player each frame. Start
 * registers callbacks on the Game singleton and builds the camera, background and parent objects.
 * It then spawns one prefab per maze cell with border pieces, starts the game and spawns the
 * player. Update advances the player after CharacterDelay. When a run ends, it shows the score
 * screen on failure or outside endless mode; otherwise it requests the next level. The game
 * answers through BuildNewMaze, which hands the old tiles to OldTileManager and lays the new maze
 * offset by the old width. Flag changes, treasure pickups and direction changes arrive through the
 * other callbacks.
 */
using System;
using System.Collections.Generic;
using Core;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Vector2 = Core.Vector2;

public class GameManager : MonoBehaviour
{
    public GameObject Background;
    public float CharacterDelay;
    public List<GameObject> TilePrefabs;
    public List<GameObject> TreasurePrefabs;

    private GameObject borderParent;
    private List<GameObject> borders;
    private GameObject finish;
    private Game game;
    private float pixelsToUnit;
    public GameObject player;

    private GameObject start;
    private GameObject tileParent;
    private GameObject[,] tiles;
    private float timer;
    private List<GameObject> treasures;
    private bool waitingForNextLevel;
    public GameObject ScoreScreen;
    private bool scoreScreenEnabled;
    /// <summary>
    /// Uniform scale for tiles, borders and start/end markers; the player uses twice this, and the
    /// way pieces use a fixed 0.4.
    /// </summary>
    private float scale = 0.1f;
    private Animator animator;

    /// <summary>
    /// Static so Debugging can toggle it without a reference; Update does nothing while it is true.
    /// </summary>
    public static bool Pause { get; set; }

    private void Start()
    {
        // Order matters here. Initialize must precede ArrangeGameObjects, which reads the width of
        // the tiles array Initialize creates and parents objects under tileParent. ArrangePlayer
        // runs after game.Start and reads the player location from the game.
        Debugging.Log("GameManager started");

        game = Game.GetInstance();
        game.RegisterTileChangedCallback(UpdateTile);
        game.RegisterNewMazeGeneratedCallback(BuildNewMaze);
        game.RegisterCollectedTreasureCallback(CollectedTreasure);
        game.RegisterChangedDirectionCallback(ChangedDirection);

        Initialize();

        ArrangeGameObjects();

        game.Start();
        Debugging.Log(game.Mode);
        ArrangePlayer();
    }

    private void Update()
    {
        if (!Pause)
        {
            if (game.Running)
            {
                // The first move waits until timer reaches CharacterDelay; after that timer stops
                // growing, so every later frame moves. A finished game skips the delay.
                if (timer >= CharacterDelay || game.Finished)
                {
                    game.MoveToNextWaypoint(Time.deltaTime);
                    Vector2d playerLocation = game.GetPlayerLocation();

                    // z = -0.05 keeps the player just in front of the tiles at z = 0, on the side
                    // of the camera at z = -1.
                    player.transform.position = new Vector3((float)playerLocation.X, (float)playerLocation.Y, -0.05f);
                }
                else
                {
                    timer += Time.deltaTime;
                }
            }
            else if (game.Finished && (game.Failed || game.Mode != GameMode.Endless))
            {
                // Reached when the game has stopped and either failed or is not in endless mode;
                // the flag makes the pause menu removal and score screen spawn happen only once.
                if (!scoreScreenEnabled)
                {
                    // destroy pausemenu
                    GameObject pauseMenu = GameObject.Find("PauseMenu");
                    Destroy(pauseMenu);
                    scoreScreenEnabled = true;

                    GameObject obj = Instantiate(ScoreScreen) as GameObject;
                    obj.name = "Canvas";
                }
            }
            else if (!waitingForNextLevel)
            {
                // A stopped endless run that did not fail: request one new level, and let
                // waitingForNextLevel block repeated requests until BuildNewMaze clears it.
                Debugging.Log("generating next level");
                waitingForNextLevel = true;
                game.ContinueLevel(15, 10);
            }
        }
    }

    /// <summary>
    /// Lets other code suppress the next-level request that Update would otherwise make.
    /// </summary>
    public void WaitForLevel()
    {
        waitingForNextLevel = true;
    }

    private void OnDestroy()
    {
        // After Reset destroys the spawned objects, these two callbacks are cleared so the game
        // stops calling CollectedTreasure and UpdateTile on this component.
        Reset();

        game.RegisterCollectedTreasureCallback(null);
        game.RegisterTileChangedCallback(null);
    }

    private void Reset()
    {
        foreach (GameObject go in tiles)
        {
            Destroy(go);
        }
        // An empty array makes a later ArrangeGameObjects compute offsetX as 0, since
        // GetUpperBound(0) of a 0 by 0 array is -1.
        tiles = new GameObject[0, 0];

        foreach (GameObject go in treasures)
        {
            Destroy(go);
        }
        treasures = new List<GameObject>();

        Destroy(player);
        Destroy(start);
        Destroy(finish);

        timer = 0f;
    }

    public static void TogglePause()
    {
        Pause = !Pause;
    }

    private void Initialize()
    {
        Debugging.Log("initializing");

        var size = game.GetSize();
        treasures = new List<GameObject>();
        tiles = new GameObject[0, 0];

        // Centres the camera on the grid. For a 15 by 10 maze, integer division gives 7 and 5, so
        // the camera sits at (6.5, 4.5, -1).
        Camera.main.transform.position = new Vector3(size.X / 2 - 0.5f, size.Y / 2 - 0.5f, -1);
        var screenPosition = Camera.main.transform.position;
        // The background goes to z = 1, behind the tiles at z = 0 as seen from the camera at z =
        // -1.
        screenPosition.z = 1;
        var background = Instantiate(Background, screenPosition, Quaternion.identity) as GameObject;
        background.name = "Background";
        background.transform.Rotate(Vector3.right, -90);
        background.transform.localScale = new Vector3(4, 4, 4);

        Camera.main.orthographicSize = 5.25f;

        tileParent = new GameObject();
        tileParent.name = "Tiles";

        borderParent = new GameObject();
        borderParent.name = "Border";
        borders = new List<GameObject>();

        Pause = false;
        waitingForNextLevel = false;
    }

    /// <summary>
    /// Fills a fresh array with one object per cell. offsetX is the width of the current array, so
    /// the first maze starts at x = 0 and a following maze is shifted right by the previous width;
    /// after a 15-wide maze, the next starts at x = 15.
    /// </summary>
    private void ArrangeGameObjects(IEnumerable<ITile> tiles = null)
    {
        Vector2 size = game.GetSize();
        int offsetX = this.tiles.GetUpperBound(0) + 1;

        Debug.Log(size);

        GameObject[,] currentTiles = new GameObject[size.X,size.Y];

        for (int x = 0; x < size.X; x++)
        {
            for (int y = 0; y < size.Y; y++)
            {
                currentTiles[x, y] = SpawnTile(x, y, size, offsetX);
            }
        }

        // UpdateTile and CollectedTreasure index this array with maze coordinates, not world
        // positions, so replacing it points them at the new maze.
        this.tiles = currentTiles;
    }
    
    /// <summary>
    /// Prefab choice comes from the exit count, and all overlay children start hidden. Start and
    /// end markers or a treasure or hint child are added next, then border pieces. The tile's own
    /// rotation is applied last, after children have been counter-rotated.
    /// </summary>
    private GameObject SpawnTile(int x, int y, Vector2 size, int offsetX)
    {
        // instantiate current tile-object
        ITile tile = game.GetTile(x, y);
        Direction direction = tile.GetDirections();
        int rotation = GetRotation(direction);

        GameObject instance = InstantiateTileObject(direction, tile.GetFlags());
        instance.name = tile.GetDirections().ToString();
        instance.transform.parent = tileParent.transform;
        instance.transform.position = new Vector3(x + offsetX, y, 0);
        instance.transform.localScale = new Vector3(scale, scale, scale);

        // check for marked, walked flags
        instance.transform.FindChild("marked").gameObject.SetActive(false);
        // Every overlay starts hidden whatever the tile's flags; only the start tile re-enables
        // selected below, and UpdateTile changes them later.
        instance.transform.FindChild("walked").gameObject.SetActive(false);
        instance.transform.FindChild("hint").gameObject.SetActive(false);
        instance.transform.FindChild("selected").gameObject.SetActive(false);

        switch (tile.GetTileType())
        {
            case TileType.Start:
                instance.transform.FindChild("selected").gameObject.SetActive(true);

                // Start markers are spawned once per scene. On later mazes a wayStart object
                // already exists, so the start tile gets no new markers.
                if (GameObject.Find("wayStart") == null)
                {
                    // instanstiate start-object
                    var go = Instantiate(TilePrefabs[5], new Vector3(x - 1, y), Quaternion.identity) as GameObject;
                    go.name = tile.GetTileType().ToString();
                    go.transform.Rotate(Vector3.up, 180);
                    go.transform.Rotate(Vector3.right, 90);
                    go.transform.localScale = new Vector3(scale, scale, scale);
                    start = go;

                    // instanstiate wayStart-object
                    go = Instantiate(TilePrefabs[6], new Vector3(x - 2.5f, y - 0.2f, 0.1f), Quaternion.identity) as GameObject;
                    go.name = "wayStart";
                    go.transform.Rotate(Vector3.up, 180);
                    go.transform.Rotate(Vector3.right, 90);
                    go.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
                }
                break;
            case TileType.End:
                // instanstiate end-object
                var gameObject = Instantiate(TilePrefabs[5], new Vector3(x + 1, y), Quaternion.identity) as GameObject;
                // End markers are created on every build; CleanupLevel destroys the previous
                // finish and wayFinish before the next maze is arranged.
                gameObject.name = tile.GetTileType().ToString();
                gameObject.transform.Rotate(Vector3.right, 270);
                gameObject.transform.localScale = new Vector3(scale, scale, scale);
                finish = gameObject;

                // instanstiate wayEnd-object
                gameObject = Instantiate(TilePrefabs[7], new Vector3(x + 2.5f, y - 1.2f, 0.1f), Quaternion.identity) as GameObject;
                gameObject.name = "wayFinish";
                gameObject.transform.Rotate(Vector3.right, 270);
                gameObject.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
                break;
            case TileType.Treasure:
            case TileType.Hint:
                // The child name is the lower-cased TileType name, so the tile prefab needs
                // children named "treasure" and "hint".
                string tileType = tile.GetTileType().ToString().ToLower();
                GameObject foundTileType = instance.transform.FindChild(tileType).gameObject;
                foundTileType.SetActive(true);
                // The child is counter-rotated by 360 - rotation before the parent is rotated by
                // rotation at the end, so the icon ends upright. For rotation 90 the child gets
                // 270, and 270 + 90 = 360.
                foundTileType.transform.Rotate(Vector3.up, 360 - rotation);
                break;
        }

        // instantiate borders
        InstantiateBorder(x, y, size, tile.GetTileType(), offsetX);

        // rotate current tile-object
        instance.transform.Rotate(Vector3.up, rotation);
        return instance;
    }

    /// <summary>
    /// Starts a fresh border list and destroys the previous maze's finish and wayFinish objects,
    /// since SpawnTile creates new ones for each End tile.
    /// </summary>
    private void CleanupLevel()
    {
        borders = new List<GameObject>();

        Destroy(GameObject.Find("wayFinish"));
        Destroy(finish);
    }

    private void ArrangePlayer()
    {
        Debugging.Log("spawning player");
        // Replaces the prefab reference in player with the spawned instance; Reset later destroys
        // this instance.
        player = Instantiate(player) as GameObject;
        player.name = "Player";
        player.transform.position = new Vector3((float)game.GetPlayerLocation().X, (float)game.GetPlayerLocation().Y, -0.05f);
        // The player is drawn at twice the tile scale, 0.2.
        float tmpScale = scale * 2;
        player.transform.localScale = new Vector3(tmpScale, tmpScale, tmpScale);
        animator = player.GetComponent<Animator>();
        // Animator bool parameters are named after Direction values; see ChangedDirection.
        animator.SetBool("Down", false);
    }

    /// <summary>
    /// Maps an exit set to a Y rotation in degrees for the prefab picked by InstantiateTileObject.
    /// Three-exit sets are tested before pairs because HasFlag also matches a pair inside a triple;
    /// Left|Up|Right must hit the first branch (90) before Up|Right could. A cell with no exits
    /// keeps 0.
    /// </summary>
    private int GetRotation(Direction directions)
    {
        int rotation = 0;

        // locking conditions
        if (directions.HasFlag(Direction.Left)
            && directions.HasFlag(Direction.Up)
            && directions.HasFlag(Direction.Right))
        {
            rotation = 90;
        }
        else if (directions.HasFlag(Direction.Down)
                 && directions.HasFlag(Direction.Up)
                 && directions.HasFlag(Direction.Right))
        {
            rotation = -90;
        }
        else if (directions.HasFlag(Direction.Down)
                 && directions.HasFlag(Direction.Left)
                 && directions.HasFlag(Direction.Up))
        {
            rotation = 180;
        }
        else if (directions.HasFlag(Direction.Down)
                 && directions.HasFlag(Direction.Left)
                 && directions.HasFlag(Direction.Right))
        {
            rotation = 0;
        } // straight conditions
        else if (directions.HasFlag(Direction.Up)
                 && directions.HasFlag(Direction.Right))
        {
            rotation = 90;
        }
        else if (directions.HasFlag(Direction.Down)
                 && directions.HasFlag(Direction.Up))
        {
            rotation = 180;
        }
        else if (directions.HasFlag(Direction.Down)
                 && directions.HasFlag(Direction.Right))
        {
            rotation = -90;
        }
        else if (directions.HasFlag(Direction.Left)
                 && directions.HasFlag(Direction.Up))
        {
            rotation = 0;
        }
        else if (directions.HasFlag(Direction.Left)
                 && directions.HasFlag(Direction.Right))
        {
            rotation = 0;
        }
        else if (directions.HasFlag(Direction.Down))
        {
            rotation = 180;
        }
        else if (directions.HasFlag(Direction.Left))
        {
            rotation = 0;
        }
        else if (directions.HasFlag(Direction.Right))
        {
            rotation = -90;
        }
        else if (directions.HasFlag(Direction.Up))
        {
            rotation = 90;
        }

        return rotation;
    }

    private GameObject InstantiateTileObject(Direction directions, TileFlag flags)
    {
        // The exit count picks the prefab index: one exit uses 1, three use 3. A pair that
        // Opposites reports false for, meaning a corner, is redirected to prefab 0, leaving 2 for
        // straight pieces.
        int tileType = (int)directions.Count();

        if (tileType == 2 && !directions.Opposites())
        {
            tileType = 0;
        }

        return Instantiate(TilePrefabs[tileType]) as GameObject;
    }

    /// <summary>
    /// Adds frame pieces for one cell. A corner piece (prefab 9) goes diagonally outside each grid
    /// corner. A side piece (prefab 8) goes left of column 0 or right of the last column unless the
    /// cell is Start or End. Another side piece goes below the first row or above the last row. All
    /// are shifted by offsetX like the tiles.
    /// </summary>
    private void InstantiateBorder(int x, int y, Vector2 size, TileType type, int offsetX)
    {
        GameObject borderTile = null;

        if (x == 0 && y == 0)
        {
            // For cell (0,0) with offsetX 0, the corner piece lands at (-1, -1).
            borderTile = Instantiate(TilePrefabs[9], new Vector3(x - 1 + offsetX, y - 1), Quaternion.identity) as GameObject;
            borderTile.transform.Rotate(Vector3.up, 90);
            borderTile.transform.Rotate(Vector3.back, 90);
        }
        else if (x == 0 && y == size.Y - 1)
        {
            borderTile = Instantiate(TilePrefabs[9], new Vector3(x - 1 + offsetX, y + 1), Quaternion.identity) as GameObject;
            borderTile.transform.Rotate(Vector3.up, 180);
            borderTile.transform.Rotate(Vector3.right, 90);
        }
        else if (x == size.X - 1 && y == 0)
        {
            borderTile = Instantiate(TilePrefabs[9], new Vector3(x + 1 + offsetX, y - 1), Quaternion.identity) as GameObject;
            borderTile.transform.Rotate(Vector3.right, -90);
        }
        else if (x == size.X - 1 && y == size.Y - 1)
        {
            borderTile = Instantiate(TilePrefabs[9], new Vector3(x + 1 + offsetX, y + 1), Quaternion.identity) as GameObject;
            borderTile.transform.Rotate(Vector3.right, -90);
            borderTile.transform.Rotate(Vector3.up, -90);
        }

        if (borderTile != null)
        {
            borderTile.transform.parent = borderParent.transform;
            borderTile.transform.localScale = new Vector3(scale, scale, scale);
            borders.Add(borderTile);
        }

        // Start and End cells get no left or right piece, leaving the frame open where the start
        // and finish markers sit.
        if (type != TileType.Start && type != TileType.End)
        {

            if (x == 0)
            {
                borderTile = Instantiate(TilePrefabs[8], new Vector3(x - 1 + offsetX, y), Quaternion.identity) as GameObject;
                borderTile.transform.Rotate(Vector3.up, 90);
                borderTile.transform.Rotate(Vector3.back, 90);
            }
            else if (x == size.X - 1)
            {
                borderTile = Instantiate(TilePrefabs[8], new Vector3(x + 1 + offsetX, y), Quaternion.identity) as GameObject;
                borderTile.transform.Rotate(Vector3.up, -90);
                borderTile.transform.Rotate(Vector3.back, -90);
            }
        }

        if (borderTile != null)
        {
            borderTile.transform.parent = borderParent.transform;
            borderTile.transform.localScale = new Vector3(scale, scale, scale);
            borders.Add(borderTile);
        }

        // Pieces below the first row and above the last row are placed for every cell in those
        // rows, Start and End included.
        if (y == 0)
        {
            borderTile = Instantiate(TilePrefabs[8], new Vector3(x + offsetX, y - 1), Quaternion.identity) as GameObject;
            borderTile.transform.Rotate(Vector3.right, -90);
        }
        else if (y == size.Y - 1)
        {
            borderTile = Instantiate(TilePrefabs[8], new Vector3(x + offsetX, y + 1), Quaternion.identity) as GameObject;
            borderTile.transform.Rotate(Vector3.right, -90);
            borderTile.transform.Rotate(Vector3.up, 180);
        }

        if (borderTile != null)
        {
            borderTile.transform.parent = borderParent.transform;
            borderTile.transform.localScale = new Vector3(scale, scale, scale);
            borders.Add(borderTile);
        }
    }

    /// <summary>
    /// Callback from the game with the next level's tiles; null is ignored. It clears the wait flag
    /// and lets OldTileManager handle the current tiles. It then arranges the new maze beside them,
    /// recentres the camera, resets the delay timer, sets speed 1 and restarts the game.
    /// </summary>
    private void BuildNewMaze(IEnumerable<ITile> tiles)                     
    {
        if (tiles != null)
        {
            Debugging.Log("building new maze");
            // set flag
            waitingForNextLevel = false;

            OldTileManager tileManager = GameObject.Find("GameManager").GetComponent<OldTileManager>();
            tileManager.AddAllCurrentTiles();
            // Must run before ArrangeGameObjects replaces this.tiles, because the width passed
            // here comes from the old array.
            tileManager.MoveAllTiles(this.tiles.GetUpperBound(0) + 1);

            CleanupLevel();
            ArrangeGameObjects(tiles);
            // Camera x uses + 0.5 here, not - 0.5 as in Initialize; for a 15 by 10 maze it is
            // placed at (7.5, 4.5, -1).
            Camera.main.transform.position = new Vector3(game.GetSize().X / 2 + 0.5f, game.GetSize().Y / 2 - 0.5f, -1);
            timer = 0f;
            game.SetPlayerMovementSpeed(1f);
            game.Start();
        }
    }

    /// <summary>
    /// Hides the child whose name is the lower-cased TreasureType name on the tile at the given
    /// maze cell; the location must lie inside the current array.
    /// </summary>
    private void CollectedTreasure(Vector2 location, TreasureType type)
    {
        // find tile by location and get type
        // find corresponding treasure object
        GameObject tmpTile = tiles[location.X, location.Y];
        string info = type.ToString().ToLower();
        tmpTile.transform.FindChild(info).gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the one overlay that matches the tile's flag and hides the other three, or hides all
    /// four for None. A value equal to none of the five cases leaves the overlays unchanged.
    /// </summary>
    private void UpdateTile(ITile tile)
    {
        // find game object by tile-location
        Vector2 location = tile.GetLocation();
        GameObject tmpTile = tiles[location.X, location.Y];

        // get tile flags and change the children active states to match them
        switch (tile.GetFlags())
        {
            case TileFlag.None:
                tmpTile.transform.FindChild("marked").gameObject.SetActive(false);
                tmpTile.transform.FindChild("walked").gameObject.SetActive(false);
                tmpTile.transform.FindChild("hint").gameObject.SetActive(false);
                tmpTile.transform.FindChild("selected").gameObject.SetActive(false);
                break;
            case TileFlag.Marked:
                tmpTile.transform.FindChild("marked").gameObject.SetActive(true);
                tmpTile.transform.FindChild("walked").gameObject.SetActive(false);
                tmpTile.transform.FindChild("hint").gameObject.SetActive(false);
                tmpTile.transform.FindChild("selected").gameObject.SetActive(false);
                break;
            case TileFlag.Selected:
                tmpTile.transform.FindChild("marked").gameObject.SetActive(false);
                tmpTile.transform.FindChild("walked").gameObject.SetActive(false);
                tmpTile.transform.FindChild("hint").gameObject.SetActive(false);
                tmpTile.transform.FindChild("selected").gameObject.SetActive(true);
                break;
            case TileFlag.Hint:
                tmpTile.transform.FindChild("marked").gameObject.SetActive(false);
                tmpTile.transform.FindChild("walked").gameObject.SetActive(false);
                tmpTile.transform.FindChild("hint").gameObject.SetActive(true);
                tmpTile.transform.FindChild("selected").gameObject.SetActive(false);
                break;
            case TileFlag.Walked:
                tmpTile.transform.FindChild("marked").gameObject.SetActive(false);
                tmpTile.transform.FindChild("walked").gameObject.SetActive(true);
                tmpTile.transform.FindChild("hint").gameObject.SetActive(false);
                tmpTile.transform.FindChild("selected").gameObject.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// The new parameter is set before the old one is cleared, so when both directions are equal
    /// the parameter ends false.
    /// </summary>
    private void ChangedDirection(Direction previousDirection, Direction newDirection)
    {
        animator.SetBool(newDirection.ToString(), true);
        animator.SetBool(previousDirection.ToString(), false);
    }
}
