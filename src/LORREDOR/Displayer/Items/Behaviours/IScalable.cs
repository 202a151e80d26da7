/*
 * Exposes an item's local scale as a property and a Scale operation.
 */
using UnityEngine;

namespace LORREDOR.Displayer.Items.Behaviours 
{
    public interface IScalable
    {
        Vector3 LocalScale { get; set; }
        void Scale(Vector3 localScale);
    }
}
