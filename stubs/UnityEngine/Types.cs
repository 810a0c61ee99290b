// Stand-in for the Unity engine: values, input, output and the other members that the scripts call.
using System.Globalization;

namespace UnityEngine;

public struct Vector3
{
    public float x;
    public float y;
    public float z;

    public Vector3(float x, float y, float z = 0)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3 right => new Vector3(1, 0, 0);

    public static Vector3 up => new Vector3(0, 1, 0);

    public static Vector3 back => new Vector3(0, 0, -1);

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y);
}

public struct Vector2
{
    public float x;
    public float y;

    public Vector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }
}

public struct Quaternion
{
    public static Quaternion identity => new Quaternion();
}

public struct Rect
{
    /// <summary>
    /// The arguments are discarded, while Unity stores them.
    /// </summary>
    public Rect(float x, float y, float width, float height)
    {
    }
}

public class GUIContent
{
}

public class Sprite : Object
{
}

public class TextAsset : Object
{
    public string text { get; internal set; }
}

public enum ScreenOrientation
{
    LandscapeLeft
}

public enum DeviceType
{
    Handheld, Desktop
}

public enum SystemLanguage
{
    English, German
}

public enum TouchPhase
{
    Began, Moved
}

public struct Touch
{
    public TouchPhase phase;
    public Vector2 position;
    public Vector2 deltaPosition;
}

public static class Input
{
    public static int touchCount => Engine.Touches.Count;

    public static Touch GetTouch(int index) => Engine.Touches[index];
}

public static class Time
{
    public static float deltaTime { get; internal set; }
}

public static class Screen
{
    /// <summary>
    /// The screen size is fixed at 1280 by 720 here, while Unity reports the actual screen.
    /// </summary>
    public static int width => 1280;

    public static int height => 720;

    public static ScreenOrientation orientation { get; set; }
}

public static class SystemInfo
{
    /// <summary>
    /// This always gives Handheld, while Unity reports the real device type.
    /// </summary>
    public static DeviceType deviceType => DeviceType.Handheld;
}

public static class Application
{
    public static string persistentDataPath { get; set; } = Directory.GetCurrentDirectory();

    public static SystemLanguage systemLanguage
    {
        get => CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "de" ? SystemLanguage.German : SystemLanguage.English;
    }

    // Takes effect at the end of the frame.
    public static void LoadLevel(int index) => Engine.sceneToLoad = index;

    public static void Quit() => Engine.Quitted = true;
}

public static class Resources
{
    // The file Resources/<path>.txt beside the program, its name compared without regard to case.
    public static T Load<T>(string path) where T : Object
    {
        string root = Path.Combine(AppContext.BaseDirectory, "Resources");
        string file = Directory.EnumerateFiles(root, "*.txt", SearchOption.AllDirectories)
            .FirstOrDefault(f => string.Equals(Path.GetRelativePath(root, f), path + ".txt", StringComparison.OrdinalIgnoreCase));
        // Only text files load, as a TextAsset, and any other requested type gives null, while
        // Unity loads any asset type.
        return file == null ? null : new TextAsset { text = File.ReadAllText(file) } as T;
    }
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
}

public static class GUI
{
    public static void Label(Rect position, string text) => Engine.Labels.Add(text);

    public static bool Toggle(Rect position, bool value, string text) => text == Engine.Click ? !value : value;

    public static bool Button(Rect position, string text) => text == Engine.Click;

    /// <summary>
    /// The value comes back unchanged, while Unity's slider returns where the user drags it.
    /// </summary>
    public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) => value;
}

public static class GUILayout
{
    public static void BeginArea(Rect screenRect, GUIContent content)
    {
    }

    public static void EndArea()
    {
    }
}

public class Camera : Component
{
    public float orthographicSize = 5;

    // The camera on the object tagged MainCamera.
    public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").FirstOrDefault()?.GetComponent<Camera>();

    public Vector3 ScreenToWorldPoint(Vector3 position)
    {
        float unit = 2 * orthographicSize / Screen.height;
        Vector3 centre = transform.position;
        return new Vector3(centre.x + (position.x - Screen.width / 2f) * unit, centre.y + (position.y - Screen.height / 2f) * unit, centre.z);
    }
}

public class Animator : Component
{
    public readonly Dictionary<string, bool> Parameters = new Dictionary<string, bool>();

    public void SetBool(string name, bool value) => Parameters[name] = value;
}

public class AudioSource : Component
{
    public bool ignoreListenerVolume;

    public bool isPlaying { get; private set; }

    public void Play() => isPlaying = true;

    public void Pause() => isPlaying = false;
}

public static class AudioListener
{
    public static float volume = 1;
}
