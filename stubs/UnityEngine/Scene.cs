// Stand-in for the Unity engine: the scene's objects and components, only the members that the scripts call.
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public static Object Instantiate(Object original)
    {
        var map = new Dictionary<Object, Object>();
        // Only game objects can be copied here, because the cast throws for anything else; Unity
        // can also instantiate components and other objects.
        GameObject copy = ((GameObject)original).Copy(null, map);
        foreach (var pair in map.Where(p => p.Key is Component && p.Key is not Transform))
        {
            CopyFields(pair.Key, pair.Value, map);
        }
        return copy;
    }

    /// <summary>
    /// The rotation is ignored here, whereas Unity applies it to the copy.
    /// </summary>
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
    {
        var copy = (GameObject)Instantiate(original);
        copy.transform.position = position;
        return copy;
    }

    /// <summary>
    /// This removes the object and its children at once and does nothing for a component, unlike
    /// Unity, which delays destruction until after the current Update and can destroy components.
    /// </summary>
    public static void Destroy(Object obj)
    {
        (obj as GameObject)?.Remove();
    }

    public static void DontDestroyOnLoad(Object target)
    {
        ((GameObject)target).kept = true;
    }

    // A field that points into the original's hierarchy points to the matching part of the copy.
    private static void CopyFields(Object source, Object target, Dictionary<Object, Object> map)
    {
        for (Type type = source.GetType(); type != typeof(Component) && type != typeof(MonoBehaviour); type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                object value = field.GetValue(source);
                if (value is Object[] array)
                {
                    var copy = (Object[])array.Clone();
                    for (int i = 0; i < copy.Length; i++)
                    {
                        copy[i] = map.GetValueOrDefault(array[i], array[i]);
                    }
                    value = copy;
                }
                else if (value is Object obj)
                {
                    value = map.GetValueOrDefault(obj, obj);
                }
                else if (type.Assembly == typeof(Object).Assembly && value != null && value is not string && !value.GetType().IsValueType)
                {
                    continue;
                }
                field.SetValue(target, value);
            }
        }
    }
}

public class GameObject : Object
{
    internal static readonly List<GameObject> all = new List<GameObject>();
    internal readonly List<Component> components = new List<Component>();
    internal bool prefab;
    internal bool kept;
    private bool destroyed;
    public string name;
    public string tag;

    public GameObject()
    {
        AddComponent<Transform>();
        all.Add(this);
    }

    public Transform transform => (Transform)components[0];

    public GameObject gameObject => this;

    public bool activeSelf { get; private set; } = true;

    // Active, not destroyed and not part of a prefab.
    internal bool Live => !destroyed && activeSelf && (transform.parent == null ? !prefab : transform.parent.gameObject.Live);

    public void SetActive(bool value) => activeSelf = value;

    public static GameObject Find(string name) => all.FirstOrDefault(g => g.name == name && g.Live);

    public static GameObject[] FindGameObjectsWithTag(string tag) => all.Where(g => g.tag == tag && g.Live).ToArray();

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        return component;
    }

    public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

    public T GetComponentInChildren<T>() where T : Component => GetComponentsInChildren<T>().FirstOrDefault();

    public T[] GetComponentsInChildren<T>() where T : Component
    {
        return components.OfType<T>()
            .Concat(transform.children.Where(c => c.gameObject.activeSelf).SelectMany(c => c.gameObject.GetComponentsInChildren<T>()))
            .ToArray();
    }

    internal GameObject Copy(Transform parent, Dictionary<Object, Object> map)
    {
        var copy = new GameObject { name = name, tag = tag, activeSelf = activeSelf };
        map[this] = copy;
        map[transform] = copy.transform;
        copy.transform.parent = parent;
        copy.transform.CopyFrom(transform);
        foreach (Component component in components.Skip(1))
        {
            var clone = (Component)Activator.CreateInstance(component.GetType());
            clone.gameObject = copy;
            copy.components.Add(clone);
            map[component] = clone;
        }
        foreach (Transform child in transform.children)
        {
            child.gameObject.Copy(copy.transform, map);
        }
        return copy;
    }

    internal void Remove()
    {
        if (destroyed)
        {
            return;
        }
        destroyed = true;
        all.Remove(this);
        transform.parent = null;
        foreach (Transform child in transform.children.ToList())
        {
            child.gameObject.Remove();
        }
        foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>())
        {
            behaviour.Call("OnDestroy");
        }
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }

    public Transform transform => gameObject.transform;

    public Camera camera => GetComponent<Camera>();

    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

    public T GetComponentInChildren<T>() where T : Component => gameObject.GetComponentInChildren<T>();

    public T[] GetComponentsInChildren<T>() where T : Component => gameObject.GetComponentsInChildren<T>();
}

public class MonoBehaviour : Component
{
    internal bool started;

    internal void Call(string method)
    {
        GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }
}

public class Transform : Component
{
    internal readonly List<Transform> children = new List<Transform>();
    private Transform parentTransform;
    private Vector3 local;
    public Vector3 localScale = new Vector3(1, 1, 1);
    public Vector3 eulerAngles;

    public Vector3 position
    {
        // World position here adds only the parents' offsets, ignoring the parent rotation and
        // scale that Unity applies.
        get => parentTransform == null ? local : parentTransform.position + local;
        set => local = parentTransform == null ? value : value - parentTransform.position;
    }

    // Keeps the world position, as Unity does.
    public Transform parent
    {
        get => parentTransform;
        set
        {
            Vector3 world = position;
            parentTransform?.children.Remove(this);
            parentTransform = value;
            value?.children.Add(this);
            position = world;
        }
    }

    public int childCount => children.Count;

    public Transform GetChild(int index) => children[index];

    public Transform FindChild(string name) => children.FirstOrDefault(c => c.gameObject.name == name);

    /// <summary>
    /// This moves along the parent's axes, ignoring the object's rotation, while Unity's Translate
    /// defaults to the object's own axes.
    /// </summary>
    public void Translate(Vector3 translation) => local = local + translation;

    public void Rotate(Vector3 axis, float angle) => eulerAngles = eulerAngles + axis * angle;

    internal void CopyFrom(Transform original)
    {
        local = original.local;
        localScale = original.localScale;
        eulerAngles = original.eulerAngles;
    }
}
