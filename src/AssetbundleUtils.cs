using UnityEngine;

public static class AssetbundleUtils
{
    /// <summary>
    /// Gets the prefab (root GameObject) held by an asset bundle, or null if it holds none.
    /// </summary>
    public static GameObject GetPrefabAsset(AssetBundle assetBundle)
    {
        if (assetBundle == null)
            return null;

        // Only the first GameObject in the loaded array is returned; any other prefabs the bundle
        // holds are ignored.
        GameObject[] gameObjects = assetBundle.LoadAllAssets<GameObject>();
        if (gameObjects == null || gameObjects.Length == 0)
            return null;

        return gameObjects[0];
    }
}
