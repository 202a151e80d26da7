// Stand-in for the Unity engine: Unity.Collections (the project only imports the namespace; Allocator as in Unity).
namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid = 0,
        None = 1,
        Temp = 2,
        TempJob = 3,
        Persistent = 4,
        AudioKernel = 5
    }
}
