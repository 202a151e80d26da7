/*
 * Always performs the pivot snap, skipping PivotSnapCollider.TrySnap's mannequin condition, then
 * calls the item's hanger-pivot drop hook and returns true.
 */
using UnityEngine;
using LORREDOR.Displayer.Layers;
using LORREDOR.Utils;


public class HangerPivotSnapCollider : PivotSnapCollider
{
    public override bool TrySnap(Node effector)
    {
        TrySnapInternal(effector);

        // Call item hook
        Item item = effector as Item;
        if (item != null)
        {
            item.OnDropHangerPivotSnap(Node);
        }
        else
        {
            Logger.LogError("Unable to find effector item!\n");
        }

        return true;
    }
}
