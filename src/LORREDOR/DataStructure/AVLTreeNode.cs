/*
 * Holds one tree entry, its parent and child links and its subtree height, 1 for a new leaf;
 * links, key and height are set only inside the assembly, while Value is writable anywhere.
 */
namespace LORREDOR.DataStructure
{
    /// <summary>
    /// Node of an AVL tree.
    /// </summary>
    public class AVLTreeNode<TKey, TValue>
    {
        public TKey Key { get; internal set; }
        public TValue Value { get; set; }
        public AVLTreeNode<TKey, TValue> Parent { get; internal set; }
        public AVLTreeNode<TKey, TValue> LeftChild { get; internal set; }
        public AVLTreeNode<TKey, TValue> RightChild { get; internal set; }
        public int Height { get; internal set; }

        public AVLTreeNode(TKey key, TValue value)
        {
            Key = key;
            Value = value;
            Height = 1;
        }

        public override string ToString()
        {
            return Key + ":" + Value;
        }
    }
}
