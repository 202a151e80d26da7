namespace LORREDOR.Displayer.Commands
{
    /// <summary>
    /// How the Align command aligns the selected nodes.
    /// </summary>
    public enum AlignMode
    {
        ALIGN_CENTERS,  // align the centers of the nodes
        ALIGN_SIDES     // align one side of the nodes
    }
}
