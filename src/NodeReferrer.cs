/*
 * Lazily finds and caches the Node above this component's transform, together with that node's
 * transform. Both getters call InitNode while their cache is null, and Start tries to resolve it
 * once up front.
 */
using LORREDOR;
using UnityEngine;

public class NodeReferrer : LayerVisibility
{
    private Node m_node;
    
    private Transform m_nodeTransform;

    // by doing this, if we ever need to edit the node at time of retrieval, we can
    public Node Node
    {
        get
        {
            if (m_node == null)
            {
                InitNode();
            }
            return m_node;
        }
        set
        {
            // Setting null clears m_node but leaves the previously cached m_nodeTransform in
            // place.
            m_node = value;
            if (m_node != null)
            {
                m_nodeTransform = m_node.Transform;
            }
        }
    }

    public bool IsNodeNull()
    {
        return m_node == null;
    }

    public Transform NodeTransform
    {
        get
        {
            if (m_nodeTransform == null)
            {
                InitNode();
            }
            return m_nodeTransform;
        }
    }

    protected virtual bool InitNode()
    {
        Transform t = GetComponent<Transform>();

        if (t == null)
            return false;

        // If no parent node is found, both fields stay unset and the getters retry on every
        // access.
        m_node = Node.FindParentNode(t);
        if (m_node != null)
        {
            m_nodeTransform = m_node.Transform;
            return true;
        }

        return false;
    }

    public virtual void Start()
    {
        if (m_node == null)
        {
            InitNode();
        }
    }
}
