/*
 * Reads a loaded asset bundle into its prefab root, reset to local origin with identity rotation,
 * two named text assets and every animation clip it holds.
 */
using System;
using UnityEngine;

public class Model3DAssetbundleContent
{
    public Transform Root { get; }
    public TextAsset ShaderDictionaryJson { get; }
    public TextAsset AssetVersion { get; }
    public AnimationClip[] AnimationClips { get; }

    public Model3DAssetbundleContent(AssetBundle assetbundle)
    {
        if (assetbundle == null)
            throw new NullReferenceException(nameof(assetbundle));
        
        // A null prefab from GetPrefabAsset ends in the exception below.
        Root = AssetbundleUtils.GetPrefabAsset(assetbundle)?.transform;

        if (Root == null)
            throw new Exception("Assetbundle does not contains any Gameobject");

        Root.transform.localPosition = Vector3.zero;
        Root.transform.localRotation = Quaternion.identity;

        // Unity's LoadAsset returns null for a missing name, so either text asset may be null and
        // only the root is required.
        ShaderDictionaryJson = assetbundle.LoadAsset("shaderDictionary.txt") as TextAsset;
        AssetVersion = assetbundle.LoadAsset<TextAsset>("assetVersion.txt");
        AnimationClips = assetbundle.LoadAllAssets<AnimationClip>();
    }
}
