// Stand-in for the Rove HD renderer: one texture map of a RoveMaterial (color, normal, roughness, coating color).
using UnityEngine;

[System.Serializable]
public class RoveMaterialMap
{
    [System.Serializable]
    public class RoveMapMetaData
    {
        /// <summary>Alpha below which the map is cut out (transparent cutout materials); 0 keeps everything.</summary>
        public float CutoutThreshold = 0f;
    }

    public Texture2D texture;
    public RoveMapMetaData MetaData = new RoveMapMetaData();

    public void CopyTo(RoveMaterialMap other)
    {
        other.texture = texture;
        other.MetaData.CutoutThreshold = MetaData.CutoutThreshold;
    }
}
