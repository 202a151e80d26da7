// Stand-in for the Unity engine: the playable graph types that play an animation clip (no-op structs), Playables and Animations.
namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode { DSPClock = 0, GameTime = 1, UnscaledGameTime = 2, Manual = 3 }

    public interface IPlayable { }
    public interface IPlayableOutput { }

    public struct PlayableGraph
    {
        private bool _valid;

        public static PlayableGraph Create() => new PlayableGraph { _valid = true };
        public bool IsValid() => _valid;
        /// <summary>
        /// Play and Stop do nothing, and no clip is ever sampled; Unity's graph would pose the
        /// Animator from its clip.
        /// </summary>
        public void Play() { }
        public void Stop() { }
        public void Destroy() => _valid = false;
        public void SetTimeUpdateMode(DirectorUpdateMode value) { }
    }

    public static class PlayableOutputExtensions
    {
        public static void SetSourcePlayable<U, V>(this U output, V value) where U : struct, IPlayableOutput where V : struct, IPlayable { }
    }
}

namespace UnityEngine.Animations
{
    using UnityEngine.Playables;

    public struct AnimationClipPlayable : IPlayable
    {
        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip) => new AnimationClipPlayable();
    }

    public struct AnimationPlayableOutput : IPlayableOutput
    {
        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target) => new AnimationPlayableOutput();
    }
}
