// Stand-in for the Unity engine: the type hierarchy of the engine's objects and value types.
// Each type is partial; its members live in the files named after it.
namespace UnityEngine
{
    public partial class Object { }
    public partial class Component : Object { }
    public partial class Behaviour : Component { }
    public partial class MonoBehaviour : Behaviour { }
    public partial class GameObject : Object { }
    public partial class Transform : Component, System.Collections.IEnumerable { }
    public partial class RectTransform : Transform { }
    public partial class ScriptableObject : Object { }
    public partial struct Vector2 { }
    public partial struct Vector3 { }
    public partial struct Vector4 { }
    public partial struct Quaternion { }
    public partial struct Matrix4x4 { }
    public partial struct Color { }
    public partial struct Color32 { }
    public partial struct Bounds { }
    public partial struct Rect { }
    public partial struct Ray { }
    public partial struct Plane { }
}
