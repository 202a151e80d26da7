/*
 * Moves its GameObject between layer variants to switch rendering visibility and raycast
 * visibility, while remembering the last visible layer in previousGOLayer. SetLayerVisibility
 * sorts the current layer into a group (plain invisible, pickable invisible, pickable, or snap
 * collider and default) and picks the target layer from the two flags. Static helpers apply a
 * layer to a whole hierarchy and test whether a layer is one of the four invisible ones.
 */
using UnityEngine;

public class LayerVisibility : MonoBehaviour
{
    /// <summary>
    /// Captured in Awake and updated whenever SetLayerVisibility leaves a layer that is not an
    /// invisible one.
    /// </summary>
    public int previousGOLayer { get; set; }

    public virtual void Awake()
    {
        previousGOLayer = gameObject.layer;
    }

    public void SetLayerVisibility(bool isRaycastVisible, bool isVisible)
    {
        int currentLayer = gameObject.layer;

        // Invisible layer
        if (currentLayer == LORREDOR.Displayer.Layers.LayerDefines.invisible || currentLayer == LORREDOR.Displayer.Layers.LayerDefines.camRaycastInvisible)
        {
            // From the invisible group: not visible gives invisible; visible and raycastable
            // restores previousGOLayer; visible only gives camRaycastInvisible.
            gameObject.layer = !isVisible ? LORREDOR.Displayer.Layers.LayerDefines.invisible : (isRaycastVisible ? previousGOLayer : LORREDOR.Displayer.Layers.LayerDefines.camRaycastInvisible);
        }
        // Pickable Invisible layer
        else if (currentLayer == LORREDOR.Displayer.Layers.LayerDefines.pickableInvisible || currentLayer == LORREDOR.Displayer.Layers.LayerDefines.pickableCamRaycastInvisible)
        {
            // The pickable invisible group returns to pickable rather than to previousGOLayer.
            gameObject.layer = !isVisible ? LORREDOR.Displayer.Layers.LayerDefines.pickableInvisible : (isRaycastVisible ? LORREDOR.Displayer.Layers.LayerDefines.pickable : LORREDOR.Displayer.Layers.LayerDefines.pickableCamRaycastInvisible);
        }
        // Pickable or pickable collider layer
        else if (currentLayer == LORREDOR.Displayer.Layers.LayerDefines.pickable || currentLayer == LORREDOR.Displayer.Layers.LayerDefines.pickableCollider)
        {
            // Pickable and pickable collider keep their layer when both flags are true.
            gameObject.layer = !isVisible ? LORREDOR.Displayer.Layers.LayerDefines.pickableInvisible : (isRaycastVisible ? currentLayer : LORREDOR.Displayer.Layers.LayerDefines.pickableCamRaycastInvisible);
        }
        // Snap collider or default layer
        else if (currentLayer == LORREDOR.Displayer.Layers.LayerDefines.snapCollider || currentLayer == LORREDOR.Displayer.Layers.LayerDefines.defaultLayer || currentLayer == LORREDOR.Displayer.Layers.LayerDefines.pickableCollider)
        {
            gameObject.layer = !isVisible ? LORREDOR.Displayer.Layers.LayerDefines.invisible : (isRaycastVisible ? currentLayer : LORREDOR.Displayer.Layers.LayerDefines.camRaycastInvisible);
        }
        else
        {
            Logger.LogError("Unhandled layer : " + LayerMask.LayerToName(currentLayer) + "\n");
        }

        // Remembers the visible layer being left. Example: default going to invisible stores
        // default, and a later call with both flags true restores default.
        if (currentLayer != gameObject.layer && !IsInvisibleLayer(currentLayer))
        {
            previousGOLayer = currentLayer;
        }
    }

    /// <summary>
    /// Sets the layer on t and on all of its descendants depth-first, calling func after each set.
    /// </summary>
    public static void SetLayerRecursively(Transform t, int layer, System.Action<Transform, int> func = null)
    {
        t.gameObject.layer = layer;
        if (func != null)
        {
            func(t, layer);
        }
        for (int ch = 0; ch < t.childCount; ++ch)
        {
            SetLayerRecursively(t.GetChild(ch), layer, func);
        }
    }

    /// <summary>
    /// True only for the four invisible variants used by SetLayerVisibility.
    /// </summary>
    public static bool IsInvisibleLayer(int layer)
    {
        if (layer == LORREDOR.Displayer.Layers.LayerDefines.invisible ||
            layer == LORREDOR.Displayer.Layers.LayerDefines.camRaycastInvisible ||
            layer == LORREDOR.Displayer.Layers.LayerDefines.pickableInvisible ||
            layer == LORREDOR.Displayer.Layers.LayerDefines.pickableCamRaycastInvisible)
        {
            return true;
        }

        return false;
    }
}
