using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.Displayer.Scene.FurnitureLocator
{

    /// <summary>
    /// Main class used to detect furnitures on scene hierarchy
    /// </summary>
    public class ShelfFinder : MonoBehaviour
    {
        /// <summary>
        /// Default material
        /// Colours surfaces where anything can be placed
        /// </summary>
        [SerializeField]
        private Material _defaultMaterial;

        /// <summary>
        /// Furnitures found 
        /// </summary>
        private List<Furniture> _furnitures = new List<Furniture>();

        /// <summary>
        /// Helps colors shelves
        /// </summary>
        FurnitureColoring _colorer;


        /// <summary>
        /// Create the Furniture Locator main material
        /// Default diffuse material
        /// </summary>
        void Awake()
        {
            // This replaces whatever material was assigned in the inspector.
            _defaultMaterial = new Material(Shader.Find("Diffuse"));
           
        }

        public void OnEnable()
        {
            
            // Every enable rebuilds the furniture list and the colorer from the current scene.
            Find();
        }
        public void OnDisable()
        {
            // Relies on Find having set _colorer during OnEnable.
            _colorer.ResetColor();
        }
        /// <summary>
        /// G2d instantiated documents can't be found before this call
        /// This method is called inside the SceneManager ManagedScene function
        /// </summary>
       public  void Find()
        {
            // Root scene node
            // All furnitures have to be children of it
            Node rootNode = SceneManager.GetInstance().GetRootNode();
            // The previous list and colorer are replaced; the old colorer is not reset here.
            _furnitures = Furniture.GetFurnitures(rootNode);
            _colorer = new FurnitureColoring(_defaultMaterial, _furnitures);
            _colorer.UpdateColor();
        }
        

        /// <summary>
        /// For each furniture and shelf node, draws a red line down along -up from the node center,
        /// with length half its height plus 0.01 (extents.y 0.1 gives 0.11), and a sphere of radius
        /// 0.02 at the center.
        /// </summary>
        void OnDrawGizmos()
        {
            
            Gizmos.color = Color.red;
            for (int i = 0; i < _furnitures.Count; ++i)
            {
                Furniture furn = _furnitures[i];

                foreach (Node node in furn.Nodes)
                {
                    Vector3 dir = -1.0f * node.transform.up;
                    float maxRayDist = node.GetExtents().y + 0.01f;
                    Gizmos.DrawLine(node.GetCenter(), node.GetCenter() + dir * maxRayDist);
                    Gizmos.DrawSphere(node.GetCenter(), 0.02f);
                }

                for (int j = 0; j < furn.Shelves.Count; ++j)
                {
                    var shelf = furn.Shelves[j];
                    foreach (Node node in shelf.Nodes)
                    {
                        Vector3 dir = -1.0f * node.transform.up;
                        float maxRayDist = node.GetExtents().y + 0.01f;
                        Gizmos.DrawLine(node.GetCenter(), node.GetCenter() + dir * maxRayDist);
                        Gizmos.DrawSphere(node.GetCenter(), 0.02f);
                    }
                }            
            }
        }
    }
}
