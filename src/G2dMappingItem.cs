/*
 * Builds a lookup of shelf anchors from the loaded asset's hierarchy. ParseG2dMapping looks for a
 * child named tag_g2dmapping, reads its bay_N children and their shelf_V or shelf_H-V
 * grandchildren, and hides each shelf's mesh. The result is kept per bay id. GetShelfInfo then
 * returns a shelf's transform and scaled size for a bay and a two-part index. The dictionary is
 * rebuilt after cloning and on load, and it must exist before GetShelfInfo or HasMappingInfos is
 * used.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LORREDOR.Utils;

public class G2dMappingItem : Item
{
    #region ShelfMappingInfo
    /// <summary>
    /// One shelf anchor: its transform, its (horizontal, vertical) index pair, and the mesh used to
    /// measure it.
    /// </summary>
    private class ShelfMappingInfo
    {
        #region Members
        public Transform shelfTransform;
        /// <summary>
        /// Two entries: [0] is the horizontal index and [1] the vertical index, matched element by
        /// element in GetShelfInfo.
        /// </summary>
        public int[] index;
        private MeshFilter m_meshFilter = null;
        #endregion

        #region Properties
        /// <summary>
        /// Mesh bounds size multiplied per axis by the transform's lossy scale; for example, bounds
        /// (1, 0.5, 2) with scale (2, 1, 1) give (2, 0.5, 2). Zero when the shelf has no
        /// MeshFilter, including instances made with the parameterless constructor.
        /// </summary>
        public Vector3 ShelfSize
        {
            get
            {
                if (m_meshFilter != null)
                {
                    Vector3 size = m_meshFilter.sharedMesh.bounds.size;
                    size.Scale(shelfTransform.lossyScale);
                    return size;
                }
                return Vector3.zero;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Leaves the transform and mesh filter null and the index at (0, 0), so ShelfSize reads as
        /// zero.
        /// </summary>
        public ShelfMappingInfo()
        {
            this.shelfTransform = null;
            this.index = new int[2];
        }

        public ShelfMappingInfo(Transform shelfTransform, int horizontalIndex, int verticalIndex)
        {
            this.shelfTransform = shelfTransform;
            this.index = new int[2];
            this.index[0] = horizontalIndex;
            this.index[1] = verticalIndex;
            // The shelf object is only a marker: its mesh is kept for measuring while its renderer
            // is switched off so it is not drawn.
            this.m_meshFilter = shelfTransform.GetComponent<MeshFilter>();
            MeshRenderer meshRenderer = shelfTransform.GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                meshRenderer.enabled = false;
            }
        }
        #endregion
    }
    #endregion
    #region BayMappingInfo
    /// <summary>
    /// The shelf anchors of one bay. The list stays null until the first shelf is added, and
    /// ParseG2dMapping uses that null to drop bays with no shelves.
    /// </summary>
    private class BayMappingInfo
    {
        #region Members
        public List<ShelfMappingInfo> shelfMappingInfos;
        #endregion

        #region Methods
        public BayMappingInfo()
        {
            this.shelfMappingInfos = null;
        }

        public void AddShelfInfo(Transform shelfTransform, int horizontalIndex, int verticalIndex)
        {
            if (this.shelfMappingInfos == null)
            {
                this.shelfMappingInfos = new List<ShelfMappingInfo>();
            }
            this.shelfMappingInfos.Add(new ShelfMappingInfo(shelfTransform, horizontalIndex, verticalIndex));
        }
        #endregion
    }
    #endregion

    #region Members
    /// <summary>
    /// Keyed by the integer parsed from a bay_N name. It is created anew by every ParseG2dMapping
    /// call and is null before the first one.
    /// </summary>
    private Dictionary<int, BayMappingInfo> m_bayMappingInfos;
    #endregion

    #region Properties
    public override bool CanHaveBlisterBehaviour
    {
        get
        {
            return false;
        }
    }

    public bool HasMappingInfos
    {
        get
        {
            return m_bayMappingInfos.Count > 0;
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Linear search of the bay's shelves; the first entry whose two indices both equal
    /// shelfMappingIndex[0] and [1] wins. On a missing bay or shelf it logs an error and returns
    /// false, leaving the outs as null and Vector3.zero. shelfMappingIndex needs at least two
    /// elements.
    /// </summary>
    public bool GetShelfInfo(int bayIndex, int[] shelfMappingIndex, out Transform shelfTransform, out Vector3 shelfSize)
    {
        bool found = false;
        shelfTransform = null;
        shelfSize = Vector3.zero;
        BayMappingInfo bayMappingInfo = null;
        if (m_bayMappingInfos.TryGetValue(bayIndex, out bayMappingInfo))
        {
            for (int i = 0; i < bayMappingInfo.shelfMappingInfos.Count; i++)
            {
                ShelfMappingInfo shelfMappingInfo = bayMappingInfo.shelfMappingInfos[i];
                if (shelfMappingInfo.index[0] == shelfMappingIndex[0] &&
                   shelfMappingInfo.index[1] == shelfMappingIndex[1])
                {
                    shelfTransform = shelfMappingInfo.shelfTransform;
                    shelfSize = shelfMappingInfo.ShelfSize;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                Logger.LogError("Unable to find Bay : " + bayIndex.ToString() + " Shelf mapping info with index : ( " +
                                shelfMappingIndex[0].ToString() + ", " + shelfMappingIndex[1].ToString() + " )\n", null);
            }
        }
        else
        {
            Logger.LogError("Unable to find Bay mapping info for bay with index : " + bayIndex.ToString() + "\n", null);
        }
        return found;
    }

    public override void OnPostClone(Node referenceNode)
    {
        base.OnPostClone(referenceNode);
        // Re-parses from this clone's own asset hierarchy, so the returned transforms belong to
        // the clone and not to the reference node.
        ParseG2dMapping();
    }

    private void ParseG2dMapping()
    {
        // Replaced before any check, so a failed parse leaves an empty map and HasMappingInfos
        // reads false.
        this.m_bayMappingInfos = new Dictionary<int, BayMappingInfo>();
        if (m_assetTransform != null)
        {
            Transform tagMappingTransform = null;
            // The loop does not stop at the first match, so if several children match,
            // case-insensitively, the last one is used.
            for (int i = 0; i < m_assetTransform.childCount; i++)
            {
                Transform child = m_assetTransform.GetChild(i);
                if (child.name.ToLower().Equals("tag_g2dmapping"))
                {
                    tagMappingTransform = child;
                }
            }
            if (tagMappingTransform != null)
            {
                for (int i = 0; i < tagMappingTransform.childCount; i++)
                {
                    Transform infoTransform = tagMappingTransform.GetChild(i);
                    // Bay names need exactly one underscore. "bay_3" gives id 3; "bay_x" logs a
                    // parse error; a name such as "rack_2" parses but is only reported as
                    // unsupported.
                    string[] infoIDSplit = infoTransform.name.Split('_');
                    int bayMappingID = -1;
                    if (infoIDSplit != null && infoIDSplit.Length == 2)
                    {
                        if (!int.TryParse(infoIDSplit[1], out bayMappingID))
                        {
                            bayMappingID = -1;
                            Logger.LogError("Unable to parse id in mapping transform : " + infoTransform.name + "\n", infoTransform);
                        }
                        else if (infoIDSplit[0].ToLower().Equals("bay"))
                        {
                            int id = bayMappingID;
                            BayMappingInfo bayInfo = new BayMappingInfo();
                            for (int j = 0; j < infoTransform.childCount; j++)
                            {
                                Transform infoTypeTransform = infoTransform.GetChild(j);
                                // Reuses the split array for the shelf child's name, which
                                // likewise needs exactly one underscore; "shelf_1_2" is reported
                                // with the bay's name.
                                infoIDSplit = infoTypeTransform.name.Split('_');
                                if (infoIDSplit != null && infoIDSplit.Length == 2)
                                {
                                    if (infoIDSplit[0].ToLower().Equals("shelf"))
                                    {
                                        // Any index component that is missing or fails to parse
                                        // stays 0, and the shelf is still added.
                                        int horizontalID = 0;
                                        int verticalID = 0;
                                        string[] shelfMappingIndexSplit = infoIDSplit[1].Split('-');
                                        if (shelfMappingIndexSplit != null)
                                        {
                                            // A single number is only the vertical index:
                                            // "shelf_4" gives (0, 4), while "shelf_2-5" gives (2,
                                            // 5).
                                            if (shelfMappingIndexSplit.Length == 1)
                                            {
                                                int parsingResult = -1;
                                                if (int.TryParse(infoIDSplit[1], out parsingResult))
                                                {
                                                    verticalID = parsingResult;
                                                }
                                                else
                                                {
                                                    Logger.LogError("Unable to parse vertical mapping index : " + infoIDSplit[1] + "\n", infoTypeTransform);
                                                }
                                            }
                                            else if (shelfMappingIndexSplit.Length == 2)
                                            {
                                                int parsingResult = -1;
                                                if (int.TryParse(shelfMappingIndexSplit[0], out parsingResult))
                                                {
                                                    horizontalID = parsingResult;
                                                }
                                                else
                                                {
                                                    Logger.LogError("Unable to parse horizontal mapping index : " + shelfMappingIndexSplit[0] + "\n", infoTypeTransform);
                                                }
                                                if (int.TryParse(shelfMappingIndexSplit[1], out parsingResult))
                                                {
                                                    verticalID = parsingResult;
                                                }
                                                else
                                                {
                                                    Logger.LogError("Unable to parse vertical mapping index : " + shelfMappingIndexSplit[1] + "\n", infoTypeTransform);
                                                }
                                            }
                                            else
                                            {
                                                // Three or more dash-separated parts, such as
                                                // "shelf_1-2-3", log an error and fall through to
                                                // register the shelf as (0, 0).
                                                Logger.LogError("Wrong mapping index vector size in : " + infoIDSplit[1] + "\n", infoTypeTransform);
                                            }
                                        }
                                        bayInfo.AddShelfInfo(infoTypeTransform, horizontalID, verticalID);
                                    }
                                    else
                                    {
                                        Logger.Log("Unsupported mapping info : '" + infoIDSplit[0] + "' in mapping transform : " + infoTransform.name + "\n", infoTransform);
                                    }
                                }
                                else
                                {
                                    Logger.LogError("Invalid mapping info : " + infoTransform.name + "\n", infoTransform);
                                }
                            }
                            if (bayInfo.shelfMappingInfos != null)
                            {
                                // Dictionary.Add throws if two bay children give the same id, for
                                // example "bay_1" and "Bay_1".
                                this.m_bayMappingInfos.Add(id, bayInfo);
                            }
                        }
                        else
                        {
                            Logger.Log("Unsupported mapping info : '" + infoIDSplit[0] + "' in mapping transform : " + infoTransform.name + "\n", infoTransform);
                        }
                    }
                    else
                    {
                        Logger.LogError("Invalid mapping info : " + infoTransform.name + "\n", infoTransform);
                    }
                }
            }
            else
            {
                Logger.LogError("Unable to find g2dmapping tag!\n", null);
            }
        }
        else
        {
            Logger.LogError("Asset transform is undefined, unable to load g2d mapping info!\n", null);
        }
    }

    public override void OnLoaded(bool success)
    {
        // Parsed before base.OnLoaded, which reports the item to the scene manager, so the mapping
        // is ready once the item counts as loaded.
        ParseG2dMapping();
        base.OnLoaded(success);
    }
    #endregion
}
