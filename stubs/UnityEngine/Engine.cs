// Stand-in for the Unity engine: the hooks with which example/ plays Unity's part (scenes, frames, touches, clicks).
namespace UnityEngine;

public static class Engine
{
    private static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
    internal static int sceneToLoad = -1;
    public static readonly List<Touch> Touches = new List<Touch>();
    public static readonly List<string> Labels = new List<string>();
    public static string Click;
    public static bool Quitted;

    public static void RegisterScene(int index, Action build) => scenes[index] = build;

    // Kept out of the scene: never found, started, updated or drawn.
    public static void SetPrefab(GameObject obj) => obj.prefab = true;

    public static IEnumerable<GameObject> GetRoots() => GameObject.all.Where(g => g.transform.parent == null && g.Live).ToList();

    // Start on the behaviours not yet started, then input (the start's taps), Update, OnGUI, and a scene to load.
    public static void Frame(float deltaTime, Action input = null)
    {
        Time.deltaTime = deltaTime;
        List<MonoBehaviour> behaviours = GameObject.all.Where(g => g.Live).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
        foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
        {
            if (behaviour.gameObject.Live)
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
        }
        input?.Invoke();
        Run(behaviours, "Update");
        Labels.Clear();
        Run(behaviours, "OnGUI");
        Click = null;

        int scene = sceneToLoad;
        if (scene >= 0)
        {
            sceneToLoad = -1;
            foreach (GameObject root in GameObject.all.Where(g => g.transform.parent == null && !g.kept).ToList())
            {
                root.Remove();
            }
            scenes[scene]();
        }
    }

    private static void Run(List<MonoBehaviour> behaviours, string method)
    {
        foreach (MonoBehaviour behaviour in behaviours)
        {
            if (behaviour.started && behaviour.gameObject.Live)
            {
                behaviour.Call(method);
            }
        }
    }
}
