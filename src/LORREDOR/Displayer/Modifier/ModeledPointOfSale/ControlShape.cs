/*
 * Serves as the base for selectable, draggable outline handles: it keeps the selected flag and
 * declares the drag, destroy and selection hooks that subclasses implement.
 */
using LORREDOR.Utils;

namespace LORREDOR.Displayer.Modifier.ModeledPointOfSale
{
    public abstract class ControlShape
    {
        protected bool m_isSelected;

        /// <summary>
        /// The setter calls OnSelect on every assignment, even when the value does not change.
        /// </summary>
        [UIControlAttributes.GUIIgnore]
        public bool IsSelected { get { return m_isSelected; } set { m_isSelected = value; OnSelect(); } }

        public ControlShape()
        {
            m_isSelected = false;
        }

        public abstract void OnDragBegin();

        public abstract void OnDragEnd();

        public abstract void DragMove(UnityEngine.Vector3 offset);

        public abstract void Destroy();

        protected abstract void OnSelect();
    }
}
