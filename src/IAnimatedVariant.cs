using UnityEngine;

/// <summary>
/// A variant played with an animation (mannequin poses).
/// </summary>
public interface IAnimatedVariant : IVariant
{
    /// <summary>
    /// Clip that poses the mannequin; IVisualRepresentation reports whether every variant is
    /// animated.
    /// </summary>
    AnimationClip AnimationClip { get; }
}
