/*
 * Wraps an existing variant so that its transform, size, mannequin flag and pickables come from
 * the wrapped object, while one animation clip plays on the Animator found under that transform
 * through a PlayableGraph. Show and Hide forward to the wrapped variant and then start or stop the
 * graph, and Destroy tears down both.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Playables;
using UnityEngine.Animations;
using System;

/// <summary>
/// Animated variant of a regular Lorredor variant
/// </summary>
public class AnimatedVariant : IAnimatedVariant, IVariant
{
    public string Id { get; }
    public Transform Transform => _variant.Transform;
    public Vector3 Size => _variant.Size;
    public AnimationClip AnimationClip { get; private set; }
    public bool IsMannequin => _variant.IsMannequin;
    public List<Pickable> Pickables => _variant.Pickables;
    private readonly IVariant _variant;
    private PlayableGraph _playableGraph;
    public bool IsDefault { get; }

    public void Show()
    {
        _variant.Show();
        _playableGraph.Play();
    }

    public void Hide()
    {
        _variant.Hide();
        _playableGraph.Stop();
    }
    
    public AnimatedVariant(string id, IVariant variant, AnimationClip animationClip, bool isDefault)
    {
        if(string.IsNullOrEmpty(id))
            throw new ArgumentNullException(nameof(id));
        
        Id = id;
        IsDefault = isDefault;
        // The wrapped variant must be assigned before Setup runs, because Setup reads Transform
        // and IsMannequin through it.
        _variant = variant ?? throw new ArgumentNullException(nameof(variant));
        Setup(animationClip);
    }

    private void Setup(AnimationClip clip)
    {
        if(clip == null)
            throw new NullReferenceException(nameof(clip));
        
        // Searches the wrapped variant's hierarchy, and construction fails when no Animator is
        // found there.
        var animator = Transform.GetComponentInChildren<Animator>();
        if (animator == null)
            throw new Exception("No Animator component found : can't create an AnimatedVariant"); 
        
        // AlwaysAnimate keeps the animator evaluating even when its renderers are off screen.
        animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        if (IsMannequin)
        {
            // On a mannequin, root motion is turned off so the clip cannot move the transform.
            animator.applyRootMotion = false;
        }

        AnimationClip = clip;
        // One clip playable feeds one animation output bound to the animator, and GameTime makes
        // the graph advance with scaled game time.
        _playableGraph = PlayableGraph.Create();
        _playableGraph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);
        var playableClip = AnimationClipPlayable.Create(_playableGraph, AnimationClip);
        AnimationPlayableOutput.Create(_playableGraph, "AnimationOutput", animator).SetSourcePlayable(playableClip);
        // The graph starts playing at construction, before any call to Show.
        _playableGraph.Play();
    }

    public void Destroy(bool immediate = false)
    {
        _variant.Destroy(immediate);
        // The IsValid check keeps a repeated Destroy call from destroying the graph a second time.
        if(_playableGraph.IsValid())
            _playableGraph.Destroy();
    }
}
