/*
 * Puts an AssetBundle under ReferencedResource counting. When the last reference goes,
 * Unload(true) releases the bundle together with every asset loaded from it.
 */
using UnityEngine;

namespace LORREDOR.Displayer.Resources
{
    public class AssetBundleResource : ReferencedResource
    {
        public AssetBundle assetBundle;

        public AssetBundleResource(AssetBundle bundle)
        {
            assetBundle = bundle;
        }

        protected override void Destroy()
        {
            if(assetBundle != null)
            {
                assetBundle.Unload(true);
            }
        }
    }
}
