// Stand-in for the Unity engine's UI: only the members that the scripts call, and Press for example/.
namespace UnityEngine.UI;

public class Button : Component
{
    public bool interactable = true;
    public readonly ButtonClickedEvent onClick = new ButtonClickedEvent();

    // The call set in the scene, as Unity's inspector sets it: a method of Target by name.
    public Object Target;
    public string Method;

    /// <summary>
    /// Press ignores interactable, unlike a pointer click on Unity's Button.
    /// </summary>
    public void Press()
    {
        Target?.GetType().GetMethod(Method).Invoke(Target, null);
        onClick.Invoke();
    }

    public class ButtonClickedEvent
    {
        private Action listeners;

        public void AddListener(Action call) => listeners += call;

        public void Invoke() => listeners?.Invoke();
    }
}

public class Text : Component
{
    public string text;
}
