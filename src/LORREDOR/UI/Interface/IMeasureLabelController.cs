/*
 * Factory for IMeasureLabel instances that also exposes the NoZTextMaterial material.
 */
using LORREDOR.Displayer.Items.Behaviours;
using UnityEngine;


namespace LORREDOR.UI.Interface
{
    public interface IMeasureLabelController
    {
        IMeasureLabel Create();
        Material NoZTextMaterial { get; }

        
    }
}
