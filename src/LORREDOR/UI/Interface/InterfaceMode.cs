/*
 * Three UI modes: scene edition, object edition and modeled point of sale.
 */
namespace LORREDOR.UI.Interface
{
    public enum InterfaceMode
    {
        SceneEditionUIMode,
        ObjectEditionUIMode,
        ModeledPosUIMode
    }
}
