/*
 * Looks up Unity layer indices by name once, when the class is first used, and derives bitmasks
 * from them for rendering and raycasting. LayerMask.NameToLayer returns -1 for a name that is not
 * defined in the project.
 */
using UnityEngine;

namespace LORREDOR.Displayer.Layers
{
    public class LayerDefines
    {
        public static int defaultLayer = LayerMask.NameToLayer("Default");
        public static int pickable = LayerMask.NameToLayer("Pickable");
        public static int pickableCamRaycastInvisible = LayerMask.NameToLayer("PickableCamRaycastInvisible");
        public static int pickableInvisible = LayerMask.NameToLayer("PickableInvisible");
        public static int camRaycastInvisible = LayerMask.NameToLayer("CamRaycastInvisible");
        public static int invisible = LayerMask.NameToLayer("Invisible");

        /// <summary>
        /// Every bit is set except the two invisible layers. For example, with invisible at 8 and
        /// pickableInvisible at 9, the mask is ~(0x100 | 0x200). A -1 index would shift by 31 in
        /// C#, because shift counts are masked, and clear bit 31 instead.
        /// </summary>
        public static int allVisibleMask = ~((1 << invisible) | (1 << pickableInvisible));
        /// <summary>
        /// The union of the three pickable layers, for raycasts that must hit anything pickable
        /// whether or not it is visible.
        /// </summary>
        public static int allPickablesMask = (1 << pickable) | (1 << pickableCamRaycastInvisible) | (1 << pickableInvisible);

        public static int snapCollider = LayerMask.NameToLayer("SnapCollider");
        public static int manipGizmo = LayerMask.NameToLayer("ManipGizmo");

        public static int ruler = LayerMask.NameToLayer("Ruler");
        public static int alwaysVisible = LayerMask.NameToLayer("AlwaysVisible");
        public static int pickableCollider = LayerMask.NameToLayer("PickableCollider");
        public static int transparentFX = LayerMask.NameToLayer("TransparentFX");
    }
}
