/*
 * Caches the Graphic components under a GameObject, shows or hides them together, and tracks
 * whether they were all enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.UI
{
    public class GraphicsRenderState
    {
        public bool IsVisible
        {
            get;
            private set;
        }

        Graphic[] m_graphics;

        public GraphicsRenderState(GameObject obj)
        {
            this.Refresh(obj);
        }

        public void SetState(bool state)
        {
            this.IsVisible = state;
            for (int i = 0; i < this.m_graphics.Length; ++i)
            {
                this.m_graphics[i].enabled = state;
            }
        }

        public void Refresh(GameObject obj)
        {
            // GetComponentsInChildren includes obj itself and skips inactive objects by default.
            this.m_graphics = obj.GetComponentsInChildren<Graphic>();
            this.IsVisible = true;
            // IsVisible ends true only if every cached graphic is enabled. The loop stops at the
            // first disabled one, and an object with no graphics counts as visible.
            for (int i = 0; this.IsVisible && i < this.m_graphics.Length; ++i)
            {
                this.IsVisible = this.m_graphics[i].enabled;
            }
        }
    }
}
