// Stand-in for the Unity engine: the UnityEngine.UIElements namespace, which the code imports but does not use.
namespace UnityEngine.UIElements
{
    public class VisualElement { }
}
