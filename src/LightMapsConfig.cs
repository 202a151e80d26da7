using System;
using System.Collections.Generic;


/// <summary>
/// Configure light map settings used by LightMapsSwitch and LightMapsSwitchWaterReflection
/// scripts. Together, these differents scripts allow to display separately lightmaps on
/// top of differents parts of the 3D scene.
///
/// Unity won't automatically import specific lightmaps settings when this script component
/// and lightmaps settings are exported. Instead, Unity will automatically import inner
/// assets such as textures (which differents parts of the 3D scene use). This is why we're
/// constructing a fake Unity lightmap settings list and associate each one of our inner 
/// lightmap settings list to the Unity exported one. 
/// </summary>
public class LightMapsConfig : UnityEngine.MonoBehaviour
{
    [Serializable]
    public class LightMapConfig
    {
        /// <summary>
        /// Encoded as RGBM (Hence, it currently doesn't support intensity and colors).
        /// </summary>
        public UnityEngine.Texture2D nearLightMap;

        /// <summary>
        /// Encoded as RGBM (Hence, it currently doesn't support intensity and colors).
        /// </summary>
        public UnityEngine.Texture2D farLightMap;

        /// <summary>
        /// Index of the near/far lightmaps couple equivalent in the Unity lightmaps
        /// settings list.
        /// If Unity already has lightmaps and differents renderers affected to them, it
        /// will shift returned real value of the LightmapIndex property for each renderers
        /// affected by this script to match the new composition that we've created.
        /// 
        /// Index start at zero.
        /// </summary>
        public int index;

        public LightMapConfig(int index, UnityEngine.Texture2D nearLightMap, UnityEngine.Texture2D farLightMap)
        {
            this.index = index;
            this.nearLightMap = nearLightMap;
            this.farLightMap = farLightMap;
        }
    }

    public List<LightMapConfig> lightMapsConfigs;

    private void Awake()
    {
        ConfigureLightMaps();
    }

    private void ConfigureLightMaps()
    {
        // Returning early skips the Destroy at the end, so this component stays on the object.
        if (lightMapsConfigs == null || lightMapsConfigs.Count == 0)
        {
            return;
        }

        UnityEngine.LightmapData[] newLightMaps = null;
        bool valid = true;

        // If Unity already have a lightmap settings list and some renderers affected to
        // some parts of this lightmaps, we need to (re)construct a new list which
        // contains the first already existing lightmaps and add the new ones.
        // We will have to affect the lightmap indexes of all renderers as the same
        // indexes on the new lightmap lists won't have the same textures on it.
        // For each new renderer's lightmap index, we also need to know the old one to
        // find the one associated to it in the renderer lightmap settings.
        
        // Fix : otherwise if we are a apply a new light map settings, Unity won't import
        // the sibling relative lightmaps textures. Currently, Unity imports textures and
        // automatically associate them to his last generated lightmap settings if textures aren't 
        // already used by the current used lightmap.

        if (UnityEngine.LightmapSettings.lightmaps != null
            && UnityEngine.LightmapSettings.lightmaps.Length > 0)
        {
            UnityEngine.LightmapData[] oldLightmaps = UnityEngine.LightmapSettings.lightmaps;

            // Config i always goes to slot firstNewLightmapIndex + i, whatever its index. Example:
            // 3 existing lightmaps and configs with indexes 1 and 0 give 5 slots, mapping 1→3 and
            // 0→4.
            int firstNewLightmapIndex = oldLightmaps.Length;
            newLightMaps = new UnityEngine.LightmapData[firstNewLightmapIndex + lightMapsConfigs.Count];

            // Copy already exisiting lightmaps.
            for (int i = 0; i < firstNewLightmapIndex; ++i)
            {
                newLightMaps[i] = oldLightmaps[i];
            }

            var knownIndexes = new Dictionary<int, int>();

            // Add new lightmaps suite.
            // Saves associated new indexes to the known ones to be able to rematch lightmaps
            // settings because index will be different.
            for (int i = firstNewLightmapIndex; i < newLightMaps.Length; ++i)
            {
                LightMapConfig cfg = lightMapsConfigs[i - firstNewLightmapIndex];

                // Checked against the combined length, so with existing lightmaps an index up to
                // oldCount + configCount - 1 passes.
                if (cfg.index >= 0 && cfg.index < newLightMaps.Length)
                {
                    var lightmapData = new UnityEngine.LightmapData();

                    // The near map is stored as the directional map and the far map as the color
                    // map.
                    lightmapData.lightmapDir = cfg.nearLightMap;
                    lightmapData.lightmapColor = cfg.farLightMap;
                    newLightMaps[i] = lightmapData;
                    // Dictionary.Add throws on a repeated index. Two configs sharing an index end
                    // the method with an exception before anything is applied.
                    knownIndexes.Add(cfg.index, i);
                }
                else
                {
                    Logger.LogError("Object : "
                        + name
                        + " lightmap config index is out of range."
                        + " Lightmaps near : "
                        + (cfg.nearLightMap != null ? cfg.nearLightMap.name : "undefined")
                        + " and far : "
                        + (cfg.farLightMap != null ? cfg.farLightMap.name : "undefined")
                        + " won't be applied!\n", this);
                    NotificationFactory.NotificationController.DisplayNotification(new LORREDOR.UI.Interface.NotificationDataBasic(CommonEnums.NotificationLevel.Error, "HD content lightmap settings are invalid! Please fix it", 2.0f));

                    valid = false;
                    // Stops at the first bad entry. Nothing is applied, since valid is now false.
                    break;
                }
            }

            if (valid)
            {
                // Lastly, we need to affect new lightmap indexes to renderers which use them.
                var renderers = GetComponentsInChildren<UnityEngine.MeshRenderer>();

                // GetComponentsInChildren without arguments skips inactive objects, so renderers
                // under inactive children keep their old index.
                if (renderers != null)
                {
                    for (int i = 0; i < renderers.Length; ++i)
                    {
                        UnityEngine.MeshRenderer renderer = renderers[i];
                        int oldLightMapIndex = renderer.lightmapIndex;

                        // Only indexes below 0xFE are translated; others are left as they are.
                        if (oldLightMapIndex >= 0 && oldLightMapIndex < 0xFE)
                        {
                            int newLightMapIndex = 0xFF;

                            // Keys are config indexes, so renderer indexes are read in config
                            // numbering. An index with no config keeps its value, which now points
                            // at one of the existing lightmaps.
                            if (knownIndexes.TryGetValue(oldLightMapIndex, out newLightMapIndex))
                            {
                                renderer.lightmapIndex = newLightMapIndex;
                            }
                            else
                            {
                                Logger.LogWarning("Renderer light map index : "
                                    + oldLightMapIndex
                                    + " not found in translation table !"
                                    + " No light map for this renderer!\n", renderer);
                            }
                        }
                    }
                }
            }
        }
        else
        {
            // If no lightmaps, we create it.
            newLightMaps = new UnityEngine.LightmapData[lightMapsConfigs.Count];

            // Without existing lightmaps the config index is the slot itself. Unfilled slots stay
            // null, a repeated index overwrites the earlier entry, and renderer indexes are not
            // touched.
            for (int i = 0; i < lightMapsConfigs.Count; ++i)
            {
                LightMapConfig cfg = lightMapsConfigs[i];

                if (cfg.index >= 0 && cfg.index < newLightMaps.Length)
                {
                    var lightmapData = new UnityEngine.LightmapData();

                    lightmapData.lightmapDir = cfg.nearLightMap;
                    lightmapData.lightmapColor = cfg.farLightMap;
                    newLightMaps[cfg.index] = lightmapData;
                }
                else
                {
                    Logger.LogError("Object : "
                        + name
                        + " lightmap config index is out of range."
                        + " Lightmaps near : "
                        + (cfg.nearLightMap != null ? cfg.nearLightMap.name : "undefined")
                        + " and far : "
                        + (cfg.farLightMap != null ? cfg.farLightMap.name : "undefined")
                        + " won't be applied!\n", this);
                    NotificationFactory.NotificationController.DisplayNotification(new LORREDOR.UI.Interface.NotificationDataBasic(CommonEnums.NotificationLevel.Error, "HD content lightmap settings are invalid! Please fix it", 2.0f));

                    valid = false;
                    break;
                }
            }
        }

        if (valid)
        {
            // Replaces the whole list, existing entries included, and only when every config was
            // valid.
            UnityEngine.LightmapSettings.lightmaps = newLightMaps;
        }
        else
        {
            Logger.LogError("Lightmap data not applied!\n", this);
        }

        // Removed after one run whether or not it applied, so configuration happens once per
        // instance. Destroy takes effect at the end of the frame.
        UnityEngine.Object.Destroy(this);
    }
}
