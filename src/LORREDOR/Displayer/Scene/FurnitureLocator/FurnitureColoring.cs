/*
 * Temporarily tints each shelf and the nodes on it with a random color per shelf, and can restore
 * the original look later. UpdateColor records each shelf renderer's enabled state, forces it on,
 * and colors the shelf with its sorted node hierarchy. Every renderer touched has its original
 * shared materials stored the first time it is recolored. ResetColor writes back those materials
 * and enabled flags, after which both dictionaries are null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.Displayer.Scene.FurnitureLocator
{
    public class FurnitureColoring
    {
        private Material m_colorizeMaterial;
        private List<Furniture> m_furnitures;
        /// <summary>
        /// Shelf renderer mapped to its enabled state before coloring.
        /// </summary>
        private Dictionary<Renderer, bool> _shelfRenderers = new Dictionary<Renderer, bool>();
        /// <summary>
        /// Renderer mapped to its shared materials before its first recolor; later recolors keep
        /// the first entry so the original is what gets restored.
        /// </summary>
        private Dictionary<Renderer, Material[]> _materialsByRenderer = new Dictionary<Renderer, Material[]>();

        public FurnitureColoring(Material colorizeMaterial, List<Furniture> furniture)
        {
            m_colorizeMaterial = colorizeMaterial;
            m_furnitures = furniture;
        }

        public void ResetColor()
        {
            foreach (var renderer in _materialsByRenderer)
            {
                Material[] mats = renderer.Value;
                renderer.Key.sharedMaterials = mats;
            }
            _materialsByRenderer = null;

            foreach (var renderer in _shelfRenderers)
            {
                bool isEnable = renderer.Value;
                renderer.Key.enabled = isEnable;
            }
            _shelfRenderers = null;
        }

        //cannot use only one material because color is changing
        //otherwise every furnitures/shelves are changing color at the same time
        public void UpdateColor()
        {
            for (int i = 0; i < m_furnitures.Count; i++)
            {
                Furniture furniture = m_furnitures[i];
                for (int s = 0; s < furniture.Shelves.Count; s++)
                {
                    Shelf shelf = furniture.Shelves[s];
                    Renderer renderer = shelf.Transform.GetComponent<Renderer>();
                    _shelfRenderers.Add(renderer, renderer.enabled);
                    // Hidden shelves are shown so the tint is visible; ResetColor puts the stored
                    // flag back.
                    renderer.enabled = true;
                    Colorize(shelf);
                }
            }
        }

        private void Colorize(Node node, Material material = null, bool isFurniture = false)
        {
            if (null == material)
            {
                material = RandomMaterial();
            }

            // A node without an asset transform gets no color.
            if (node.AssetTransform == null) { return; } 
                Colorize(node.AssetTransform, material, isFurniture);
        }

        /// <summary>
        /// Replaces every material slot of each renderer under root with the one material. For
        /// furniture, only the first renderer GetComponentsInChildren returns is recolored.
        /// </summary>
        private void Colorize(Transform root, Material material = null, bool isFurniture = false)
        {
            if (null == material)
            {
                material = RandomMaterial();
            }

            foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>())
            {
                Material[] defaultMats = renderer.sharedMaterials;
                Material[] newMats = new Material[defaultMats.Length];
                if (!_materialsByRenderer.ContainsKey(renderer))
                {
                    _materialsByRenderer.Add(renderer, defaultMats);
                }

                for (int i = 0; i < defaultMats.Length; i++)
                {
                    newMats[i] = material;
                }
                
                renderer.sharedMaterials = newMats;

                //for furnitures, only color root mesh
                if (isFurniture) break;
            }
        }

        private void Colorize(Shelf shelf)
        {
            // One material per shelf, shared by the shelf and all of its nodes, so a shelf and its
            // contents show one color that differs from other shelves.
            Material material = RandomMaterial();
            Colorize(shelf.Transform, material, false);
            foreach (Node node in shelf.GetSortedNodesHierarchy())
            {
                Colorize(node, material, Furniture.IsFurniture(node));
            }
        }

        private Material RandomMaterial()
        {
            Color color = Random.ColorHSV();
            // Copies the template material so each shelf gets its own color instance.
            Material mat = new Material(m_colorizeMaterial);
            mat.color = color;
            return mat;
        }
    }

}
