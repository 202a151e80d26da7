/*
 * Tracks the distance between two constrained translate controllers. It listens to both,
 * recomputes the distance whenever either reports a change, and passes that change on to its own
 * listeners. Setting Measure moves nothing directly; it issues a command that places the end point
 * at the requested distance from the start, along their current direction.
 */
using LORREDOR.Displayer.Commands;
using System;
using UnityEngine;

namespace LORREDOR.Manipulation.Controller
{
    [Serializable]
    public class MeasurementController : ManipulatorController, IManipulatorControllerListener
    {
        private ConstrainedTranslateController m_startTranslateController;
        private ConstrainedTranslateController m_endTranslateController;
        private float m_measure;

        public float Measure
        {
            get
            {
                return m_measure;
            }
            set
            {
                // Only finite positive lengths are accepted; any other value is logged and
                // ignored.
                if(value <= 0f || float.IsNaN(value) || float.IsInfinity(value))
                {
                    Logger.LogError("Invalid measure : " + value + "\n");
                    return;
                }

                // Example: start (0,0,0), end (3,4,0) and value 10 give direction (0.6,0.8,0) and
                // target (6,8,0). m_measure is not written here; it changes only in UpdateMeasure.
                Vector3 direction = (m_endTranslateController.ControlledTransformPosition - m_startTranslateController.ControlledTransformPosition).normalized;
                CommandManager.GetInstance().SetCommand<SetTranslateControllerPositionCommand>(new object[] { m_endTranslateController.Manipulator, 0, m_startTranslateController.ControlledTransformPosition + value * direction });
            }
        }

        public ConstrainedTranslateController Start
        {
            get
            {
                return m_startTranslateController;
            }
        }

        public ConstrainedTranslateController End
        {
            get
            {
                return m_endTranslateController;
            }
        }

        public MeasurementController(ConstrainedTranslateController startTranslateController, ConstrainedTranslateController endTranslateController) : base()
        {
            m_startTranslateController = startTranslateController;
            m_endTranslateController = endTranslateController;
            m_startTranslateController.AddListener(this);
            m_endTranslateController.AddListener(this);
            // Seeds m_measure from the current positions; this controller has no listeners yet, so
            // nothing is notified.
            UpdateMeasure();
        }

        private void UpdateMeasure()
        {
            m_measure = (m_endTranslateController.ControlledTransformPosition - m_startTranslateController.ControlledTransformPosition).magnitude;
            NotifyListeners();
        }

        public void OnChange(Manipulator manipulator, ManipulatorController controller)
        {
            UpdateMeasure();
        }

        public override void OnEnable()
        {

        }

        public override void OnDisable()
        {

        }
    }
}
