// Stand-in for the Unity engine: Animation, AnimationClip, Animator, AnimatorCullingMode, PlayMode (stored state, no animation).
namespace UnityEngine
{
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public partial class AnimationClip : Object
    {
        public AnimationClip() { }
        public float length { get; internal set; }
        public bool isLooping { get; internal set; }
    }

    public partial class Animation : Behaviour
    {
        public Animation() { }
        /// <summary>
        /// Always returns false and plays nothing; Unity returns true when the named clip exists
        /// and starts.
        /// </summary>
        public bool Play(string animation, PlayMode mode) => false;
    }

    public partial class Animator : Behaviour
    {
        public Animator() { }
        public AnimatorCullingMode cullingMode { get; set; }
        public bool applyRootMotion { get; set; }
    }
}
