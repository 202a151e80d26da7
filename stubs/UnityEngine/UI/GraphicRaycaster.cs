// Stand-in for the Unity engine: GraphicRaycaster (finds no hits: nothing is rendered).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GraphicRaycaster : BaseRaycaster
    {
        public bool ignoreReversedGraphics { get; set; } = true;
        /// <summary>
        /// Always null here; Unity gives the canvas camera outside overlay mode.
        /// </summary>
        public override Camera eventCamera => null;
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
    }
}
