using UnityEngine;
using System.Collections.Generic;

/// <summary>One transform of the hierarchy an Asset3dExport writes out, with its parent and children in the export.</summary>
public class ExportNode
{
    public Transform Transform { get; private set; }
    public ExportNode Parent { get; private set; }
    public List<ExportNode> Children { get; private set; }

    /// <summary>
    /// The constructor adds the node to parent.Children itself, so adding it there again would list
    /// it twice. A null parent makes a root.
    /// </summary>
    public ExportNode(Transform transform, ExportNode parent)
    {
        Transform = transform;
        Parent = parent;
        Children = new List<ExportNode>();
        if (parent != null)
        {
            parent.Children.Add(this);
        }
    }
}
