using UnityEngine;
using System;
using System.Collections.Generic;
using LORREDOR.Displayer.Scene;
namespace LORREDOR.Displayer.Scene.FurnitureLocator
{
    /// <summary>
    /// A shelf is a planar support that can be found on a furniture
    /// </summary>
    public class Shelf
    {
        /// <summary>
        /// Mesh bounds
        /// </summary>
        public Bounds BaseBounds { get; private set; }
        /// <summary>
        /// Nodes found on the shelf
        /// </summary>
        public List<Node> Nodes { get; private set; }

        public Mesh Mesh
        {
            get;
        }

        /// <summary>
        /// Shelf external ID
        /// </summary>
        public string ExternalId
        {
            get;
        }

        /// <summary>
        /// Shelf internal ID
        /// </summary>
        public string InternalId
        {
            get;
        }

        /// <summary>
        /// Local reference of the furniture the shelf is attached to
        /// </summary>
        private Furniture Furniture
        {
            get;
        }

        /// <summary>
        /// GameObject transform attached to the furniture hierarchy
        /// </summary>
        public Transform Transform { get; private set; }
        public Transform FurnitureTransform { get; private set; }

        /// <summary>
        /// Contains the correct shelf local position to match USER exported data in manager space
        /// due to Unity Mesh DELICATE BEHAVIOUR on building bounds AFTER rotation
        /// </summary>
        public Vector3 CorrectLocalPosition { get; private set; }

        /// <summary>
        /// The furniture must already have a RootNode, and t must carry a MeshFilter and a
        /// Renderer, otherwise construction throws.
        /// </summary>
        public Shelf(Transform t, Vector3 correctLocalPos, Furniture furniture, string externalId = null, string internalId = null)
        {
            Transform = t;
            ExternalId = externalId;
            InternalId = internalId;
            Furniture = furniture;
            FurnitureTransform = Furniture.RootNode.transform;
            CorrectLocalPosition = correctLocalPos;
            Mesh = t.GetComponent<MeshFilter>().sharedMesh;
            Nodes = new List<Node>();

            // Renderer.bounds is a world-space box. Raising the y extent by 0.01 widens it by 0.01
            // above and below, e.g. extents.y 0.005 becomes 0.015 and the height goes from 0.01 to
            // 0.03.
            Bounds b = t.GetComponent<Renderer>().bounds;
            Vector3 size = b.extents;
            size.y += 0.01f;
            b.extents = size;
            BaseBounds = b;
        }

        /// <summary>
        /// Sorting order is: higher along the shelf's up axis first, then lower to higher along
        /// right, then along forward. Differences under 0.01 count as equal, and nodes with the
        /// same name always compare equal.
        /// </summary>
        private int CompareItemsByPosition(Node n1, Node n2)
        {
            Vector3 center = Transform.position;
            if (n1.name.Equals(n2.name))
                return 0;

            // le N1 est il au dessus du N2
            float h1 = Vector3.Dot((n1.transform.position - center), Transform.up);
            float h2 = Vector3.Dot((n2.transform.position - center), Transform.up);

            int r = 0;
            if (Mathf.Abs(h1 - h2) >= 0.01f)
                r = -1 * h1.CompareTo(h2);

            if (r == 0)
            {
                // le N1 est il a droite du N2
                float right1 = Vector3.Dot((n1.transform.position - center), Transform.right);
                float right2 = Vector3.Dot((n2.transform.position - center), Transform.right);
                if (Mathf.Abs(right1 - right2) >= 0.01f)
                    r = right1.CompareTo(right2);

                if (r == 0)
                {
                    // le N1 est il en avant du N2
                    float front1 = Vector3.Dot((n1.transform.position - center), Transform.forward);
                    float front2 = Vector3.Dot((n2.transform.position - center), Transform.forward);
                    if (Mathf.Abs(front1 - front2) >= 0.01f)
                        r = front1.CompareTo(front2);
                }
            }
            return r;
        }

        /// <summary>
        /// Depth-first pre-order walk. Top-level nodes come out in their stored order and are not
        /// filtered by IsDeleted. Children are sorted by position and pushed in reverse, so they
        /// pop in sorted order.
        /// </summary>
        public List<Node> GetSortedNodesHierarchy()
        {
            Stack<Node> stack = new Stack<Node>();
            List<Node> finalList = new List<Node>(Nodes);
            finalList.Reverse();
            foreach (Node item in finalList)
            {
                stack.Push(item);
            }
            finalList.Clear();
            while (stack.Count > 0)
            {
                Node node = stack.Pop();   
                // A node can be left out of the result while its children are still visited.
                if (Furniture.CouldBeInExports(node))
                {
                    finalList.Add(node);
                }
                // The walk does not descend into nested furnitures, although the furniture node
                // itself can still be listed.
                if (!Displayer.Scene.FurnitureLocator.Furniture.IsFurniture(node) && node.AllChildren.Count > 0)
                {
                    List<Node> validChildren = new List<Node>();
                    foreach (Node child in node.AllChildren)
                    {
                        if (!child.IsDeleted)
                            validChildren.Add(child);
                    }
                    SortNodesList(validChildren);
                    validChildren.Reverse();
                    foreach (Node child in validChildren)
                    {
                        stack.Push(child);
                    }
                }
            }
            return finalList;
        }

        /// <summary>
        /// Sorts nodes by position using the furniture orientation
        /// </summary>
        /// <param name="nodes"></param>
        public void SortNodesList(List<Node> nodes)
        {
            // The comparator reads the shelf's axes, so the shelf is briefly given the furniture's
            // rotation to sort along furniture axes. The original rotation is restored after
            // sorting.
            Quaternion bakedRot = Transform.rotation;
            Transform.rotation = FurnitureTransform.rotation;
            nodes.Sort(CompareItemsByPosition);
            Transform.rotation = bakedRot;
        }
    }
}
