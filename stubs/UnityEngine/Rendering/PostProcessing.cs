// Stand-in for the Unity engine: PostProcessLayer and PostProcessVolume (plain behaviours, no effect applied).
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessLayer : MonoBehaviour { }

    public sealed class PostProcessVolume : MonoBehaviour { }
}
