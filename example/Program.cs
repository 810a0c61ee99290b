// The start: plays Unity's part for the scripts. It builds the three scenes from blank placeholders,
// runs frames of 0.02 s and turns typed lines into taps and swipes.
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

// Frame length in seconds. Every frame in the loop uses it, and "wait" turns seconds into frame
// counts with it, so "wait 12" runs 600 frames.
const float step = 0.02f;
// The save folder is the first argument when one is given, else the default path made absolute.
// ProgramTests passes a new temp folder, so every run starts without settings or scores.
Application.persistentDataPath = Path.GetFullPath(args.Length > 0 ? args[0] : Application.persistentDataPath);
Directory.CreateDirectory(Application.persistentDataPath);
// Scene builders are stored by index, and Engine.Frame runs the one for a pending index at the end
// of a frame, after removing every root not marked kept.
Engine.RegisterScene(0, BuildInitializer);
Engine.RegisterScene(1, BuildMenu);
Engine.RegisterScene(2, BuildGame);
Application.LoadLevel(0);
// A scene is built only at the end of a frame and its behaviours start in the next one. Three
// frames let the first scene be built, started, and any scene its Start asks for be built too,
// before the first prompt.
for (int i = 0; i < 3; i++)
{
    Engine.Frame(step);
}
Console.WriteLine("commands: click NAME, swipe X1 Y1 X2 Y2 ..., wait SECONDS, show [NAME], quit");

string line;
// Input stops on "quit", when the program sets Engine.Quitted, or when standard input closes and
// ReadLine returns null. ProgramTests depends on that last case after writing its commands.
while (!Engine.Quitted && (line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Everything after the command word, joined by single spaces, so a name such as "Main Camera"
    // survives while runs of spaces collapse.
    string rest = string.Join(" ", words.Skip(1));
    switch (words.FirstOrDefault())
    {
        case "click":
            Click(rest);
            break;
        case "swipe":
            // Coordinates parse with the invariant culture, so "0.5" reads the same on every
            // machine. A word that is not a number throws and ends the program.
            Swipe(words.Skip(1).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray());
            break;
        case "wait":
            // The number of frames is seconds divided by the step, rounded, and never below one.
            // "wait 4" gives 200 frames and "wait 0" still runs one.
            for (int i = Math.Max(1, (int)Math.Round(double.Parse(rest, CultureInfo.InvariantCulture) / step)); i > 0; i--)
            {
                Engine.Frame(step);
            }
            break;
        case "show":
            // A frame runs first because Engine.Frame clears Labels and refills them in OnGUI.
            // That way the labels printed below and the positions are from the current state.
            Engine.Frame(step);
            GameObject shown = GameObject.Find(rest);
            // An empty name lists every live root. An unknown name prints no objects, only the
            // labels.
            foreach (GameObject root in rest.Length == 0 ? Engine.GetRoots() : shown == null ? new GameObject[0] : new[] { shown })
            {
                Show(root, string.Empty);
            }
            Engine.Labels.ForEach(label => Console.WriteLine("label: " + label.TrimEnd()));
            break;
        default:
            // An unknown command still advances one frame, so time moves on for every line typed.
            Console.WriteLine("unknown command: " + line);
            Engine.Frame(step);
            break;
    }
}

void Click(string name)
{
    // The input action runs inside the frame after Start and before Update, so this frame's Update
    // already sees the press.
    Engine.Frame(step, () =>
    {
        Button button = GameObject.Find(name)?.GetComponent<Button>();
        if (button == null)
        {
            // Without a Button component the name goes to Engine.Click for OnGUI to compare with
            // its own drawn buttons. Frame resets it to null right after OnGUI, so it lasts one
            // frame.
            Engine.Click = name;
        }
        else if (!button.interactable)
        {
            // ProgramTests looks for this exact line to prove a button such as NextLevelButton was
            // disabled.
            Console.WriteLine(name + " is disabled");
        }
        else
        {
            button.Press();
        }
    });
}

// One finger down on the first world point, moved to each next, a frame apiece, then lifted.
void Swipe(float[] points)
{
    // Shared by every queued frame action, so each frame's delta is measured from the screen point
    // placed by the frame before.
    Vector2 previous = new Vector2();
    // Values are read in x,y pairs, one frame per pair. A trailing odd value is ignored.
    for (int i = 0; i + 1 < points.Length; i += 2)
    {
        int index = i;
        Engine.Frame(step, () =>
        {
            Camera camera = Camera.main;
            // Pixels per world unit for the orthographic camera: the screen height spans twice its
            // size. With a height of 600 and a size of 5 that is 60, so world point (1, 0) with
            // the camera at (0, 0) lands at (width/2 + 60, 300).
            float pixels = Screen.height / (2 * camera.orthographicSize);
            Vector3 centre = camera.transform.position;
            var position = new Vector2(Screen.width / 2f + (points[index] - centre.x) * pixels, Screen.height / 2f + (points[index + 1] - centre.y) * pixels);
            // The first point is the finger going down, so it has no delta and the Began phase.
            // Every later point is a Moved touch with the step from the last one.
            var delta = index == 0 ? new Vector2() : new Vector2(position.x - previous.x, position.y - previous.y);
            // Cleared each frame so exactly one touch is seen at a time.
            Engine.Touches.Clear();
            Engine.Touches.Add(new Touch { phase = index == 0 ? TouchPhase.Began : TouchPhase.Moved, position = position, deltaPosition = delta });
            previous = position;
        });
    }
    // One more frame with no touches is the lift. TouchInput sees the finger gone only here.
    Engine.Touches.Clear();
    Engine.Frame(step);
}

// Prints one line per object: indent, name, position to two decimals, the Y turn when non-zero,
// trimmed Text, the Animator parameters that are true, then "disabled" and "playing". It recurses
// into active children two spaces deeper, and ProgramTests matches these exact strings.
void Show(GameObject obj, string indent)
{
    Vector3 position = obj.transform.position;
    var parts = new List<string> { indent + obj.name, string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##})", position.x, position.y) };
    if (obj.transform.eulerAngles.y != 0)
    {
        parts.Add(string.Format(CultureInfo.InvariantCulture, "turned {0}", obj.transform.eulerAngles.y));
    }
    if (obj.GetComponent<Text>() is Text text)
    {
        parts.Add("\"" + text.text?.TrimEnd() + "\"");
    }
    if (obj.GetComponent<Animator>() is Animator animator)
    {
        parts.AddRange(animator.Parameters.Where(p => p.Value).Select(p => p.Key));
    }
    if (obj.GetComponent<Button>() is Button button && !button.interactable)
    {
        parts.Add("disabled");
    }
    if (obj.GetComponent<AudioSource>() is AudioSource music && music.isPlaying)
    {
        parts.Add("playing");
    }
    Console.WriteLine(string.Join(" ", parts));
    for (int i = 0; i < obj.transform.childCount; i++)
    {
        // Only activeSelf is checked, so an inactive child and its whole subtree are left out,
        // such as PauseObject before the game is paused.
        if (obj.transform.GetChild(i).gameObject.activeSelf)
        {
            Show(obj.transform.GetChild(i).gameObject, indent + "  ");
        }
    }
}

GameObject Place(string name, GameObject parent = null)
{
    var obj = new GameObject();
    obj.name = name;
    if (parent != null)
    {
        obj.transform.parent = parent.transform;
    }
    return obj;
}

// Marks the object so Engine never finds, starts, updates or lists it, and returns it so the call
// can wrap Place.
GameObject Prefab(GameObject obj)
{
    Engine.SetPrefab(obj);
    return obj;
}

// A button that calls the method of target, with a child Text.
GameObject Wire(GameObject obj, UnityEngine.Object target, string method)
{
    Button button = obj.AddComponent<Button>();
    button.Target = target;
    button.Method = method;
    // The Text child is what Show prints under the button, as in "NormalModeButton (0, 0) isShown"
    // followed by "  Text (0, 0) "Normal"".
    Place("Text", obj).AddComponent<Text>();
    return obj;
}

void PlaceCamera(GameObject camera)
{
    // Camera.main, which Swipe reads, finds the camera by this tag.
    camera.tag = "MainCamera";
    camera.AddComponent<Camera>();
}

void BuildInitializer()
{
    var initializer = Place("Initializer").AddComponent<Initializer>();
    // Debugging is kept as a prefab while Data stays a live object in the scene.
    initializer.Debugging = Prefab(Place("Debugging"));
    initializer.Debugging.AddComponent<Debugging>();
    initializer.DataObject = Place("Data");
    initializer.DataObject.AddComponent<Data>();
}

void BuildMenu()
{
    PlaceCamera(Place("Main Camera"));
    Place("Source", Place("Music")).AddComponent<AudioSource>();
    var menu = Place("UIManager").AddComponent<UIManagerScript>();
    // Each public Animator field of UIManagerScript gets an object named after the field with its
    // first letter raised, so a field "normalModeButton" becomes "NormalModeButton". The test
    // commands use these names.
    foreach (FieldInfo field in typeof(UIManagerScript).GetFields().Where(f => f.FieldType == typeof(Animator)))
    {
        string name = char.ToUpper(field.Name[0]) + field.Name.Substring(1);
        GameObject obj = Place(name);
        field.SetValue(menu, obj.AddComponent<Animator>());
        // Names with "Button", or ending in "Toggle", become pressable. NormalModeButton calls
        // NormalModeButtonFunction if that method exists, else NormalButtonFunction with "Mode"
        // removed.
        if (name.Contains("Button") || name.EndsWith("Toggle"))
        {
            obj.tag = "Button";
            string method = typeof(UIManagerScript).GetMethod(name + "Function") != null ? name + "Function" : name.Replace("Mode", string.Empty) + "Function";
            Wire(obj, menu, method);
        }
    }
    // The highscores panel gets its own Text child, which carries the "Level: 1 - Score: …" line
    // that HighscoresListTheLevelPlayed checks.
    Place("Text", menu.highscoresPanel.gameObject).AddComponent<Text>();
    menu.levels = new List<Animator>();
    // Two pages of five level buttons, numbered straight through: page 2, i 3 gives Level8. Their
    // target is null, so Press only fires onClick listeners.
    for (int page = 1; page <= 2; page++)
    {
        GameObject levels = Place("Levels" + page);
        menu.levels.Add(levels.AddComponent<Animator>());
        for (int i = 1; i <= 5; i++)
        {
            Wire(Place("Level" + ((page - 1) * 5 + i), levels), null, null);
        }
    }
}

void BuildGame()
{
    GameObject camera = Place("Main Camera");
    PlaceCamera(camera);
    camera.AddComponent<TouchInput>();

    GameObject managerObject = Place("GameManager");
    var manager = managerObject.AddComponent<GameManager>();
    managerObject.AddComponent<OldTileManager>();
    manager.CharacterDelay = 3;
    // The tile prefabs keep this order in TilePrefabs. The first five get the flag children.
    string[] tiles = { "corner", "deadEnd", "straight", "t", "cross", "startEnd", "wayStart", "wayFinish", "border", "borderCorner" };
    manager.TilePrefabs = tiles.Select(name => Prefab(Place(name))).ToList();
    foreach (GameObject tile in manager.TilePrefabs.Take(5))
    {
        foreach (string child in new[] { "marked", "walked", "hint", "selected", "treasure" })
        {
            Place(child, tile);
        }
        // The treasure marker starts hidden on every tile prefab, while the other flag children
        // stay active.
        tile.transform.FindChild("treasure").gameObject.SetActive(false);
    }
    manager.Background = Prefab(Place("Background"));
    manager.player = Prefab(Place("Player"));
    manager.player.AddComponent<Animator>();

    GameObject screen = Prefab(Place("ScoreScreen"));
    var score = screen.AddComponent<ScoreScreen>();
    score.Stars = new[] { Place("Star1", screen), Place("Star2", screen), Place("Star3", screen) };
    score.NextLevelButton = Wire(Place("NextLevelButton", screen), score, "LoadNextLevel");
    score.RetryLevelButton = Wire(Place("RetryLevelButton", screen), score, "RetryLevel");
    Wire(Place("MenuButton", screen), score, "ReturnToMenu");
    score.WinText = Place("WinText", screen);
    score.WinText.AddComponent<Text>();
    manager.ScoreScreen = screen;

    GameObject pauseMenu = Place("PauseMenu");
    var pause = pauseMenu.AddComponent<PauseMenu>();
    Wire(Place("PauseButton", pauseMenu), pause, "TogglePauseMenu");
    pause.PauseObject = Place("PauseObject", pauseMenu);
    pause.RetryLevelButton = Wire(Place("RetryLevelButton", pause.PauseObject), pause, "RetryLevel");
    Wire(Place("MenuButton", pause.PauseObject), pause, "ReturnToMenu");
    // Hidden so Show skips the pause buttons until PauseButton toggles the menu.
    pause.PauseObject.SetActive(false);
}
