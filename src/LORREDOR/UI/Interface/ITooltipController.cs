/*
 * Sets tooltip text at three levels, UI, intermediate and scene object, and toggles picked-item
 * info tooltips.
 */
using LORREDOR.Displayer.Items;

namespace LORREDOR.UI.Interface
{
    public interface ITooltipController 
    {
        string UITooltip { set; }
        string IntermediateTooltip { set; }
        string SceneObjectTooltip { set; }
        bool EnableScenePickedItemInfoTooltip { get; set; }
    }
}
