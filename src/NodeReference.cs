/*
 * Holds a node both as a live reference and by its id. Unity serializes only the id, and the
 * getter uses SceneManager to look the node up again when the reference is missing or about to be
 * destroyed.
 */
using System;

[Serializable]
public class NodeReference
{
    public Node Node
    {
        get
        {
            if(m_node != null) {
                if(m_node.IsAboutToBeDestroyed) {
                    // A node flagged for destruction is replaced with whatever SceneManager now
                    // returns for its id, which may be null. The stored id then follows the node
                    // that was found.
                    m_node = SceneManager.GetInstance().GetNode(m_node.m_id);
                }
                if(m_node != null && m_nodeId != m_node.m_id) {
                    m_nodeId = m_node.m_id;
                }
                return m_node;
            } else {
                m_node = SceneManager.GetInstance().GetNode(m_nodeId);
                if(m_node != null) {
                    m_nodeId = m_node.m_id;
                }
                return m_node;
            }
        }
    }

    public NodeReference(Node node) {
        m_node = node;
        m_nodeId = node.m_id;
    }
    
    private Node m_node; //Non-serializable member, only a live reference to the node.
    [UnityEngine.SerializeField]
    private int m_nodeId; //Serializable member, preserves the node id between sessions.
    
    public override string ToString()
    {
        return m_nodeId.ToString();
    }
}
