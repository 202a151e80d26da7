/*
 * Prepares a bay theme template for use. The root object is renamed "BayBackground", and
 * FindTemplateParts records each part by name, reassigns its shaders, recenters its mesh pivots
 * and adds collider and picking components. The recorded parts are then detached from their
 * parents and moved to the origin, so GetPart can return them by name. SetThemeTemplateObject and
 * OnResourcesLoaded both run this preparation; OnResourcesLoaded also clears the template field
 * before the base class runs its callback.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.Displayer.Themes
{
    public class BayThemeEntry : VisualElementThemeEntry
    {
        /// <summary>
        /// Part name mapped to its object, the root included under "BayBackground"; stays null
        /// until a template is prepared.
        /// </summary>
        private Dictionary<string, GameObject> _bayParts;

        public BayThemeEntry(string id, string templateURL, string uuid, int modificationDate) 
            : base(id, templateURL, uuid, modificationDate)
        {
        }

        public void SetThemeTemplateObject(GameObject templateObject)
        {
            TemplateInstance = templateObject;
            if (templateObject != null)
            {
                templateObject.name = "BayBackground";
                _bayParts = new Dictionary<string, GameObject>();
                FindTemplateParts(templateObject.transform);

                foreach (var bayPart in _bayParts)
                {
                    GameObject partObject = bayPart.Value;
                    // Detaching lets each part be used on its own without moving with the template
                    // root.
                    partObject.transform.parent = null;
                    partObject.transform.position = Vector3.zero;
                }
            }
        }

        public GameObject GetPart(string partName)
        {
            GameObject part = null;
            // With no template prepared, null is returned without a warning; an unknown name logs
            // a warning and returns null.
            if (_bayParts != null && !_bayParts.TryGetValue(partName, out part))
            {
                Logger.LogWarning("Unable to find part : " + partName + " in bay theme id : " + Id + "\n");
            }
            return part;
        }

        /// <summary>
        /// For each distinct non-null material on the renderer, takes the shader name from the
        /// theme's dictionary. If no dictionary is loaded, the material keeps its current shader
        /// name, and an error is logged unless Id is "-1". The name is then applied through either
        /// the standard or the legacy path.
        /// </summary>
        private void ReplaceLDShaders(Renderer renderer)
        {
            List<Material> sharedMats = new List<Material>();

            Material[] mats = renderer.sharedMaterials;
            if (mats != null && mats.Length > 0)
            {
                for (int i = 0; i < mats.Length; ++i)
                {
                    Material mat = mats[i];
                    if (mat == null)
                    {
                        Logger.LogWarning(i + "th material is null in item " + renderer.transform.name + ", ID " + Id);
                        continue;
                    }

                    // A material used in several slots is handled once.
                    if (sharedMats.Contains(mat))
                    {
                        continue;
                    }

                    string newShader = GetShaderNameForMaterial(mat.name);

                    if (newShader == null)
                    {
                        Debug.LogError("ShaderDictionary test: shader is null for " + mat.name + " on object " + renderer.transform.name, renderer.transform);
                    }
                    else if (newShader.Equals(dictionary_unavailable))
                    {
                        if (Id != "-1") // Only -1 legacy spaces shouldnt have a dictionary.
                        {
                            Debug.LogError("ShaderDictionary test: shader dictionary cannot be found in asset " + Id, renderer.transform);
                        }

                        newShader = mat.shader.name;
                    }

                    sharedMats.Add(mat);

                    if (StandardMaterialUtils.useStandardShaders)
                    {
                        StandardMaterialUtils.SetStandardShader(mat, false, newShader);
                    }
                    else
                    {
                        GraphicsManager.GetInstance().SetLegacyLDShader(mat, newShader, false);
                    }
                }
            }
            else
            {
                Logger.LogError("No materials on bay theme part : " + renderer.transform.name);
            }

            // After all the shaders are set, set up their default *LORREDOR MaterialParams*, because
            // setting the shader resets all of the material's LORREDOR parameters (*Color, *Texture, *Cutoff, *Fade etc.)
            foreach (var sharedMat in sharedMats)
            {
                StandardMaterialUtils.SetUpStandardLORREDORMaterial(sharedMat, -1f);
            }
        }

        /// <summary>
        /// Only the root recurses, so the parts are the root and its direct children; names must be
        /// unique because Dictionary.Add throws on a repeat. Only the first renderer in each part's
        /// subtree gets shader and pivot handling.
        /// </summary>
        private void FindTemplateParts(Transform root)
        {
            _bayParts.Add(root.name, root.gameObject);

            // Skip bays and products which have been converted to prefabs without meshes
            Renderer meshRend = root.GetComponentInChildren<Renderer>();
            if (meshRend != null)
            {
                ReplaceLDShaders(meshRend);

                MeshFilter meshFilter = meshRend.GetComponent<MeshFilter>();
                if (meshFilter != null)
                {
                    // Unity's MeshFilter.mesh returns this filter's own mesh instance, so
                    // recentering does not change a mesh shared with other objects.
                    CenterMeshPivot(meshFilter.mesh);
                }
                else
                {
                    Logger.LogError("Bay theme part : " + root.name + " mesh filter is undefined\n", root);
                }
            }

            GameObject colliderOwner = root.gameObject;
            MeshCollider meshCollider = null;
            if (root.name != "BayBackground")
            {
                meshCollider = root.GetComponentInChildren<MeshCollider>();
            }

            // A child MeshCollider is swapped for a CustomMeshCollider built from its recentered
            // mesh, with picking and snapping added on that object. Without one, the part itself
            // gets a CustomMeshCollider and Snapable.
            if (meshCollider != null)
            {
                colliderOwner = meshCollider.gameObject;
                Mesh mesh = meshCollider.sharedMesh;
                if (mesh != null)
                {
                    CenterMeshPivot(mesh);
                }
                colliderOwner.AddComponent<CustomMeshCollider>().SetMesh(mesh, true);
                // DestroyImmediate removes the Unity collider at once, so the object does not keep
                // both colliders.
                GameObject.DestroyImmediate(meshCollider);
                colliderOwner.AddComponent<PickableCollider>().Render(false);
                colliderOwner.AddComponent<Snapable>();
            }
            else
            {
                colliderOwner.AddComponent<CustomMeshCollider>();
                colliderOwner.AddComponent<Snapable>();
            }

            if (meshRend)
            {
                meshRend.gameObject.AddComponent<Pickable>().Render(false);
            }

            if (root.name == "BayBackground")
            {
                for (int i = 0; i < root.transform.childCount; ++i)
                {
                    FindTemplateParts(root.GetChild(i));
                }
            }
        }

        /// <summary>
        /// Shifts every vertex by the bounds center so the mesh's bounds become centered on its
        /// local origin. Example: with a center of (0,0.5,0), the vertex (1,1,0) becomes (1,0.5,0).
        /// </summary>
        private void CenterMeshPivot(Mesh mesh)
        {
            Vector3[] oldVerticesList = mesh.vertices;

            Vector3 center = mesh.bounds.center;
            for (int i = 0; i < oldVerticesList.Length; i++)
            {
                oldVerticesList[i] -= center;
            }
            mesh.vertices = oldVerticesList;

            mesh.RecalculateBounds();
        }

        protected override void OnResourcesLoaded()
        {
            GameObject templateObject = TemplateInstance;
            if (templateObject != null)
            {
                templateObject.name = "BayBackground";
                _bayParts = new Dictionary<string, GameObject>();
                FindTemplateParts(templateObject.transform);
                
                foreach (var bayPart in _bayParts)
                {
                    GameObject partObject = bayPart.Value;
                    partObject.transform.parent = null;
                    partObject.transform.position = Vector3.zero;
                }

                // Sets the field directly, because the property setter would log an error for
                // null.
                _templateInstance = null;
            }
            base.OnResourcesLoaded();
        }
    }
}
