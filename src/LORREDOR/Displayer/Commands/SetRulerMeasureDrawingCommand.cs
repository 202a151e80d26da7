/*
 * Turns a ruler's measure drawing on with given start and end offsets, or turns it off, and
 * returns the ruler to its earlier drawing state on undo. Do first records whether drawing was on
 * and the current start and end point offsets, then applies the new state. Undo turns drawing back
 * on with the recorded offsets if it had been on, and otherwise turns it off.
 */
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class SetRulerMeasureDrawingCommand : Command.ICommand
    {
        public SetRulerMeasureDrawingCommand()
        {
        }

        public SetRulerMeasureDrawingCommand(HUDRuler ruler, bool enableMeasureDrawing, 
            Vector3 startMeasureDrawingLocalOffset, Vector3 endMeasureDrawingLocalOffset)
        {
            m_ruler = ruler;
            m_enableMeasureDrawing = enableMeasureDrawing;
            m_startMeasureDrawingLocalOffset = startMeasureDrawingLocalOffset;
            m_endMeasureDrawingLocalOffset = endMeasureDrawingLocalOffset;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            // Recorded on each Do, so a redo saves the state it finds, which after an undo is the
            // state this command restored.
            m_previousEnableMeasureDrawing = m_ruler.IsMeasureDrawing;
            m_previousStartMeasureDrawingLocalOffset = m_ruler.StartPoint.measureDrawingLocalOffset;
            m_previousEndMeasureDrawingLocalOffset = m_ruler.EndPoint.measureDrawingLocalOffset;

            // When drawing is turned off, the offsets passed to the constructor are not used.
            if (m_enableMeasureDrawing)
            {
                m_ruler.SetMeasureDrawingData(m_startMeasureDrawingLocalOffset, m_endMeasureDrawingLocalOffset);
            }
            else
            {
                m_ruler.DisableMeasureDrawing();
            }
            
            return true;
        }

        public void Undo()
        {
            // The recorded offsets are written back only when drawing had been on; offsets
            // recorded while it was off are not applied.
            if (m_previousEnableMeasureDrawing)
            {
                m_ruler.SetMeasureDrawingData(m_previousStartMeasureDrawingLocalOffset, m_previousEndMeasureDrawingLocalOffset);
            }
            else
            {
                m_ruler.DisableMeasureDrawing();
            }
        }

        public void OnDiscardFromUndoHistory()
        {
        }

        public void OnDiscardFromRedoHistory()
        {
        }

        static string m_name = "SetRulerMeasureDrawing";

        private HUDRuler m_ruler;
        private bool m_enableMeasureDrawing;
        private Vector3 m_startMeasureDrawingLocalOffset;
        private Vector3 m_endMeasureDrawingLocalOffset;
        /// <summary>
        /// The earlier state is recorded by Do and read by Undo.
        /// </summary>
        private bool m_previousEnableMeasureDrawing;
        private Vector3 m_previousStartMeasureDrawingLocalOffset;
        private Vector3 m_previousEndMeasureDrawingLocalOffset;
    }
}
