/*
 * Finds furniture in a scene node tree and assigns the nodes under each one to its shelves.
 * GetFurnitures starts a depth-first walk that carries the index of the enclosing furniture and
 * shelf down to each child. When a node qualifies as furniture, a new Furniture is built; its
 * constructor collects and sorts its shelves at once. Later descendants are matched against those
 * shelves, or kept in the furniture's own node list when no shelf matches. The walk also sets each
 * model's VisibleInExports flag. Once the walk ends, each shelf sorts its nodes; any exception is
 * logged and the furnitures found so far are returned.
 */
using System.Collections.Generic;
using System.Linq;
using LORREDOR.Utils;
using UnityEngine;


namespace LORREDOR.Displayer.Scene.FurnitureLocator
{
    public class Furniture
    {
        /// <summary>
        /// Margin added below an item's half height when ray casting down to a shelf, so a shelf
        /// touching the item's bottom still counts as a hit.
        /// </summary>
        public const float INTERSECTION_CHECK_DISTANCE_METER = 0.01f;
        /// <summary>
        /// Tolerance used when sorting shelves: two shelves whose local y differ by at most 0.02
        /// count as one row and are ordered by x instead.
        /// </summary>
        public const float SHELF_ALIGNEMENT_THRESHOLD = 0.02f;

        public Node RootNode { get; private set; }
        /// <summary>
        /// Nodes under this furniture that were not matched to any shelf.
        /// </summary>
        public List<Node> Nodes { get; private set; }
        public List<Shelf> Shelves { get; private set; }

        public static List<Furniture> GetFurnitures(Node rootNode)
        {
            List<Furniture> detectedFurnitures = new List<Furniture>();
            try
            {
                // Index -1 for both furniture and shelf means the root has no enclosing furniture
                // or shelf.
                RecursiveFindFurnitureAndShelves(rootNode, -1, -1, detectedFurnitures);
                foreach (Furniture furniture in detectedFurnitures)
                {
                    foreach (Shelf shelf in furniture.Shelves)
                    {
                        // Sorting waits until the whole walk is done, because nodes are appended
                        // to shelves in traversal order.
                        shelf.SortNodesList(shelf.Nodes);
                    }
                }
            }
            catch (System.Exception e)
            {
                Logger.LogError("An error occured during the parsing of the scene to get the furnitures : \n" + e);
            }

            return detectedFurnitures;
        }

        private Furniture(Node rootNode)
        {
            this.RootNode = rootNode;
            Nodes = new List<Node>();
            // Shelves must exist before the walk reaches this furniture's descendants, since
            // DetectNodeShelfIndex matches them against this list.
            FindShelves();

            FurnitureLogger.Log("new furniture" + rootNode.m_id + " shelves count=" + Shelves.Count);
        }

        private void FindShelves()
        {
            // Only shelf transforms that carry both a MeshFilter and a Renderer become shelves.
            var shelfTransforms = GetAllShelfTransforms(RootNode).Where(t => t.GetComponent<MeshFilter>() != null && t.GetComponent<Renderer>() != null).ToList();
            Shelves = new List<Shelf>();

            foreach (Transform shelfTransform in shelfTransforms)
            {
                Vector3 localPosWRTRootNode = shelfTransform.position - RootNode.transform.position;
                // Projects the world offset onto the root's unit right, up and forward axes,
                // giving a position in the root's rotated frame with scale ignored. Example: with
                // an unrotated root at (2,0,0) and a shelf at (2,1.5,0.3), the local position is
                // (0,1.5,0.3).
                Vector3 localPosition = new Vector3(Vector3.Dot(localPosWRTRootNode, RootNode.transform.right),
                                                    Vector3.Dot(localPosWRTRootNode, RootNode.transform.up),
                                                    Vector3.Dot(localPosWRTRootNode, RootNode.transform.forward));
                string nodeToExcludeExternalId = null;
                string nodeToExcludeInternalId = null;
                // GetComponentInParent also checks the shelf object itself; when the nearest Item
                // is not the furniture root, that item's external and internal ids go to the
                // Shelf.
                Item nodeToExclude = shelfTransform.gameObject.GetComponentInParent<Item>();
                if (nodeToExclude != null && nodeToExclude.m_id != RootNode.m_id)
                {
                    nodeToExcludeExternalId = nodeToExclude.Model.GetExternalId();
                    nodeToExcludeInternalId = nodeToExclude.Model.GetInternalId();
                }

                Shelves.Add(new Shelf(shelfTransform, localPosition, this, nodeToExcludeExternalId, nodeToExcludeInternalId));
            }

            // Orders shelves top to bottom, then left to right within a row. Example: s1 at
            // y=1.00, x=0.5 and s2 at y=1.01, x=0.1 differ by only 0.01 in y, so x decides and s2
            // comes first. Shelves within the tolerance on both axes compare equal, and List.Sort
            // keeps no fixed order for them.
            Shelves.Sort(delegate(Shelf s1, Shelf s2)
            {
                if (Mathf.Abs(s2.CorrectLocalPosition.y - s1.CorrectLocalPosition.y) > SHELF_ALIGNEMENT_THRESHOLD)
                {
                    return s2.CorrectLocalPosition.y.CompareTo(s1.CorrectLocalPosition.y);
                }
                else if (Mathf.Abs(s2.CorrectLocalPosition.x - s1.CorrectLocalPosition.x) > SHELF_ALIGNEMENT_THRESHOLD)
                {
                    return s1.CorrectLocalPosition.x.CompareTo(s2.CorrectLocalPosition.x);
                }

                return 0;
            });
        }

        /// <summary>
        /// Gathers the transforms ChildrenByName("shelf") finds on this node's asset, then recurses
        /// into children that are not furniture themselves, so a nested furniture keeps its own
        /// shelves. A node with a negative id or marked deleted adds nothing, and neither does its
        /// subtree. The root call takes every shelf; child nodes take at most one.
        /// </summary>
        private List<Transform> GetAllShelfTransforms(Node currentNode, bool oneShelfOnly = false)
        {
            List<Transform> shelfTransforms = new List<Transform>();
            if (currentNode.m_id < 0 || currentNode.IsDeleted)
            {
                return shelfTransforms;
            }

            if (currentNode.AssetTransform != null)
            {
                List<Transform> newTransforms = currentNode.AssetTransform.ChildrenByName("shelf");
                if (!oneShelfOnly || newTransforms.Count <= 1)
                {
                    shelfTransforms.AddRange(newTransforms);
                }
                else
                {
                    Logger.LogError("Found " + newTransforms.Count + " shelfs on item-as-shelf " + currentNode.m_id + ". Only the last one will be used.");
                    shelfTransforms.Add(newTransforms.Last());
                }
            }


            foreach (var child in currentNode.AllChildren)
            {
                if (!IsFurniture(child))
                {
                    shelfTransforms.AddRange(GetAllShelfTransforms(child, true));
                }
            }

            return shelfTransforms;
        }

        //return -1 if not found
        private int DetectNodeShelfIndex(Node itemNode)
        {
            Vector3 itemHalfSize;
            MiscUtils.TransformExtents(itemNode.GetExtents(), itemNode.transform, out itemHalfSize);
            // itemHalfSize is a half size, so it is doubled to get the full box size.
            Bounds itemBounds = new Bounds(itemNode.GetCenter(), itemHalfSize * 2);
            int intersectionShelfCount = 0;
            int intersectingShelfIndex = -1; //if only one shelf, store its index there
            for (int i = 0; i < Shelves.Count; i++)
            {
                if (Shelves[i].BaseBounds.Intersects(itemBounds))
                {
                    intersectionShelfCount++;
                    intersectingShelfIndex = i;
                }

                // Stops at the second overlap, because two overlaps already make the bounds test
                // inconclusive.
                if (intersectionShelfCount > 1)
                {
                    break;
                }
            }

            if (intersectionShelfCount == 1)
            {
                return intersectingShelfIndex;
            }

            //else let raycast test part

            Vector3 rayDir = -1.0f * itemNode.transform.up;
            Ray ray = new Ray(itemNode.GetCenter(), rayDir);
            // Example: with a y extent of 0.15 the ray reaches 0.16 below the center, i.e. 1 cm
            // past the item's bottom.
            float maxDistance = itemNode.GetExtents().y + INTERSECTION_CHECK_DISTANCE_METER;

            Dictionary<int, MathUtils.Triangle3InterInfo> intersections = new Dictionary<int, MathUtils.Triangle3InterInfo>();
            for (int i = 0; i < Shelves.Count; i++)
            {
                Shelf shelf = Shelves[i];
                MathUtils.Triangle3InterInfo info;
                if (CollisionManager.RayCast(shelf.Mesh, shelf.Transform, ray, out info, maxDistance))
                {
                    intersections.Add(i, info);
                }
            }

            //get closest index
            if (intersections.Count > 0)
            {
                float closestDistance = float.MaxValue;
                foreach (KeyValuePair<int, MathUtils.Triangle3InterInfo> intersection in intersections)
                {
                    MathUtils.Triangle3InterInfo intersectionInfo = intersection.Value;
                    if (intersectionInfo.distance < closestDistance)
                    {
                        closestDistance = intersectionInfo.distance;
                        intersectingShelfIndex = intersection.Key;
                    }
                }
            }

            // When no ray hits, this is -1 if no bounds overlapped, or the index of the second
            // overlapping shelf if the bounds test stopped at two.
            return intersectingShelfIndex;
        }

        /// <summary>
        /// Only Items that have an asset transform can qualify. An item passing IsG2d always
        /// counts; any other item needs a furniture or fixture catalog type and a valid hierarchy.
        /// </summary>
        public static bool IsFurniture(Node node)
        {
            var item = node as Item;
            if (item == null || !item.AssetTransform)
            {
                return false;
            }
            return ((item != null) && item.IsG2d()) || (IsFurnitureType(item) && HasValidFurnitureHierarchy(item.AssetTransform));
        }

        private static bool IsFurnitureType(Item item)
        {
            if (item == null || item.Model == null || item.Model.LibEntry == null)
                return false;
            
            // The catalog type is lower-cased before comparison; the names from ItemTypes are
            // compared as they are.
            return !string.IsNullOrEmpty(item.Model.LibEntry.CatalogItem.Type) && (
                item.Model.LibEntry.CatalogItem.Type.ToLower() == ItemTypes.GetInstance().Furniture.Name ||  
                item.Model.LibEntry.CatalogItem.Type.ToLower() == ItemTypes.GetInstance().Fixture.Name);
        }

        private static bool HasValidFurnitureHierarchy(Transform assetTransform)
        {
            // Valid when the asset has a tag_g2dmapping child or has no shelf child. An asset with
            // shelf children but no mapping tag fails, which is exactly what IsItemAsShelf tests.
            return assetTransform.ChildrenByName("tag_g2dmapping").Count > 0 ||
                assetTransform.ChildrenByName("shelf").Count == 0;
        }

        private static bool IsItemAsShelf(Node node)
        {
            var item = node as Item;
            return item && item.AssetTransform && !HasValidFurnitureHierarchy(item.AssetTransform);
        }

        public bool CouldBeInExports(Node node)
        {
            // Item-as-shelf nodes and Composite3dItem or InternalItem nodes are excluded.
            return !IsItemAsShelf(node) && !IsNeverInExports(node);
        }

        public static bool IsNeverInExports(Node node)
        {
            return node is Composite3dItem || node is InternalItem;
        }

        /// <summary>
        /// Indices are passed by value, so a change made here affects only this node's subtree.
        /// Each node is checked against its enclosing furniture before being tested as furniture
        /// itself. A nested furniture is therefore first placed on its parent's shelf and then
        /// becomes the current furniture for its own children.
        /// </summary>
        private static void RecursiveFindFurnitureAndShelves(Node node, int currentFurnitureIndex, int currentShelfIndex, List<Furniture> furnitures)
        {
            if (node != null && node.IsDeleted) return;
            // The cast assumes every node in the tree is an Item; its model carries the export
            // flag.
            var model = ((Item)node).Model;
            //it can be this node state or one of its parents
            if (ShouldBeOnFurniture(currentFurnitureIndex))
            {
                if (furnitures[currentFurnitureIndex].CouldBeInExports(node))
                {
                    model.VisibleInExports = true;

                    bool shouldBeOnShelf = ShouldBeOnShelf(currentShelfIndex);
                    //if a shelf or a furniture was found this node should be managed by it
                    if (!shouldBeOnShelf)
                    {
                        //else this is an item that may be on a shelf (but not actually detected as such right now)
                        currentShelfIndex = furnitures[currentFurnitureIndex].DetectNodeShelfIndex(node);
                        // A found index also passes to the children, so they are not added again;
                        // they are reached through this node on the shelf. With -1, each child
                        // runs its own detection.
                        if (ShouldBeOnShelf(currentShelfIndex))
                        {
                            AddNodeOnShelf(node, furnitures, currentFurnitureIndex, currentShelfIndex);
                        }
                        else
                        {
                            //if not, just put it in furniture children
                            AddNodeOnFurniture(node, furnitures, currentFurnitureIndex);
                        }
                    }
                }
                else
                {
                    // Nodes inside a furniture that cannot be exported are hidden from exports and
                    // placed nowhere.
                    model.VisibleInExports = false;
                }
            }
            else if (IsNeverInExports(node))
            {
                model.VisibleInExports = false;
            }
            else
            {
                model.VisibleInExports = true;
            }

            //else its not a shelf not a furniture and no shelf/furniture was detected above
            //it should be children of node or node's parents

            //if this node is detected as furniture, it should be the current furniture of child nodes
            if (IsFurniture(node))
            {
                var furniture = new Furniture(node);
                furnitures.Add(furniture);
                // Children refer to the new furniture by its position in the shared list.
                currentFurnitureIndex = furnitures.Count - 1;
                currentShelfIndex = -1; //we are changing current furniture so reseting current shelf is necessary
            }

            foreach (Node child in node.AllChildren)
            {
                RecursiveFindFurnitureAndShelves(child, currentFurnitureIndex, currentShelfIndex, furnitures);
            }
        }

        private static bool ShouldBeOnShelf(int currentShelfIndex)
        {
            return currentShelfIndex != -1;
        }

        private static bool ShouldBeOnFurniture(int currentFurnitureIndex)
        {
            return currentFurnitureIndex != -1;
        }

        private static void AddNodeOnShelf(Node node, List<Furniture> furnitures, int currentFurnitureIndex, int currentShelfIndex)
        {
            try
            {
                furnitures[currentFurnitureIndex].Shelves[currentShelfIndex].Nodes.Add(node);
            }
            catch (System.Exception e)
            {
                Logger.LogError(e.ToString());
                // Rethrowing lets the failure unwind the whole recursion up to the catch in
                // GetFurnitures.
                throw;
            }
        }

        private static void AddNodeOnFurniture(Node node, List<Furniture> furnitures, int currentFurnitureIndex)
        {
            try
            {
                furnitures[currentFurnitureIndex].Nodes.Add(node);
            }
            catch (System.Exception e)
            {
                Logger.LogError(e.ToString());
                throw;
            }
        }
    }
}
