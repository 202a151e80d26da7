/*
 * Keeps a list of controllers ordered along their axis and enforces spacing rules between
 * neighbours. Each adjacent pair has a stored distance, a lock flag and a measurement manipulator,
 * all at the index of the lower controller. The chain registers as a listener on every controller.
 * When one changes, OnChanged finds its index and RefreshControllers walks forward and then
 * backward, carrying locked gaps along and collapsing gaps that have gone negative;
 * RefreshDistances then stores the new unlocked gaps. Lock flags change only outside Free mode,
 * and Reset clears them all.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using LORREDOR.Utils;
using LORREDOR.Manipulation;

namespace LORREDOR.Displayer.Modifier.ModularObject {

public class ControllerChain : IControllerListener {

	public bool ToggleMeasures {
		set {
			bool enable = value;
			for (int i = 0; i < m_measurementManipulators.Count; i++) {
				m_measurementManipulators[i].IsEnabled = enable;
			}
		}
	}

	public ControlMode ControlMode {
		get { return m_controlMode; }
		set { m_controlMode = value; }
	}

	public ControllerChain(List<Controller> controllers, Transform parent, ControlMode controlMode) {
		m_controlMode = controlMode;
		m_controllers = controllers;
		// There is one gap for each pair of neighbours, so gap i lies between controller i and
		// controller i+1.
		m_distances = new List<float>(controllers.Count - 1);
		m_lockedDistances = new List<bool>(controllers.Count - 1);
		m_measurementManipulators = new List<Manipulator>(controllers.Count - 1);
		// Controllers are sorted by the projection of their position onto their own axis, and
		// nulls compare as equal. For example, projections 5, 1 and 3 sort into the order 1, 3, 5.
		m_controllers.Sort(new Comparison<Controller>(delegate(Controller a, Controller b) {
			if (a == null || b == null) {
				return 0;
			}
			return Vector3.Dot(a.Axis, a.WorldPosition).CompareTo(Vector3.Dot(b.Axis, b.WorldPosition));
		}));
		for (int i = 0; i < m_controllers.Count; i++) {
			Controller controller = m_controllers[i];
			if (i < m_controllers.Count - 1) {
				// reserve memory
				m_distances.Add(0.0f);
				m_lockedDistances.Add(false);
				// Each manipulator spans controller i to controller i+1 along the cross product of
				// the axis and the ortho axis, and the last argument is true in Anchor mode.
				Manipulator measurementManipulator = ModularItemMeasurementManipulator.Create("measure", parent, controller, m_controllers[i + 1], Vector3.Cross(controller.Axis, controller.OrthoAxis), 15, m_controllers[i].Color, m_controlMode == ControlMode.Anchor);
				if (measurementManipulator != null) {
					m_measurementManipulators.Add(measurementManipulator);
				}
				else {
					Logger.LogError("Measure manipulator is undefined\n");
				}
			}
			controller.ControllerChain = this;
			m_controllers[i].AddListener(this);
		}
		// Reset computes the initial distances, with every gap unlocked.
		Reset();
	}

	public void ToggleMeasuresForController(Controller controller, bool isEnabled) {
		for (int i = 0; i < m_controllers.Count; i++) {
			if (m_controllers[i] == controller) {
				// The last controller borders only the gap before it. Any other controller toggles
				// the gap after it, and also the gap before it unless it is the first.
				if (i == m_controllers.Count - 1) {
					m_measurementManipulators[i - 1].IsEnabled = isEnabled;
				}
				else {
					m_measurementManipulators[i].IsEnabled = isEnabled;
					if (i > 0) {
						m_measurementManipulators[i - 1].IsEnabled = isEnabled;
					}
				}
				break;
			}
		}
	}

	public void Draw() {
		// Nothing is drawn in Anchor mode. Otherwise each controller's ortho line is drawn when
		// the chain has more than one controller.
		if (m_controlMode == ControlMode.Anchor) {
			return;
		}
		if (m_controllers.Count > 1) {
			for (int i = 0; i < m_controllers.Count; i++) {
				Controller c = m_controllers[i];
				Vector3 p = c.WorldPosition;
				DrawUtils.DrawLine(p, p + c.OrthoExtent * c.OrthoAxis, c.Color, false);
			}
		}
	}

	public void Reset() {
		for (int i = 0; i < m_lockedDistances.Count; i++) {
			m_lockedDistances[i] = false;
		}
		RefreshDistances();
	}

	private float ComputeDistance(int index) {
		if (index < m_controllers.Count - 1) {
			// This is the signed gap projected on the lower controller's axis. For example, with
			// axis +x and positions x=2 and x=5 it is 3; a negative value means the pair has
			// crossed.
			return Vector3.Dot(m_controllers[index + 1].WorldPosition - m_controllers[index].WorldPosition, m_controllers[index].Axis);
		}
		else {
			return 0.0f;
		}
	}

	public bool IsControllerLocked(Controller controller) {
		int index = GetControllerIndex(controller);
		// An unknown controller (index -1) or the last controller, which has no gap after it,
		// reports unlocked.
		return index < 0 || index >= m_lockedDistances.Count ? false : m_lockedDistances[index];
	}

	public void SetControllerLock(Controller controller, bool isLocked) {
		// Lock requests are ignored in Free mode. A locked gap's label turns gray, and an unlocked
		// one takes the controller's color back.
		if (m_controlMode == ControlMode.Free) {
			return;
		}
		int index = GetControllerIndex(controller);
		if (index >= 0 && index < m_lockedDistances.Count) {
			m_lockedDistances[index] = isLocked;
			if (isLocked) {
				(m_measurementManipulators[index].Renderer as ModularItemMeasurementManipulator).Label.Color = Color.gray;
			}
			else {
				(m_measurementManipulators[index].Renderer as ModularItemMeasurementManipulator).Label.Color = m_controllers[index].Color;
			}
		}
	}

	public void UpdateRenderers() {
		for (int i = 0; i < m_measurementManipulators.Count; i++) {
			// Notifying each manipulator controller's listeners makes the measurement renderers
			// refresh.
			m_measurementManipulators[i].Controller.NotifyListeners();
		}
	}

	private int GetControllerIndex(Controller controller) {
		for (int i = 0; i < m_controllers.Count; i++) {
			if (m_controllers[i] == controller) {
				return i;
			}
		}
		Logger.LogError("Unable to find controller : " + controller.Manipulator.Name + " in chain\n");
		return -1;
	}

	private void RefreshControllers(int index, bool previous, bool following) {
		int initialIndex = index;
		// following
		if (following) {
			while (index < m_distances.Count) {
				Controller controller = m_controllers[index];
				Controller follower = m_controllers[index + 1];
				Vector3 p = controller.WorldPosition;
				// A locked gap places the follower at the stored distance ahead, and the walk
				// carries on with the next pair.
				if (m_lockedDistances[index]) {
					follower.Set(this, p + m_distances[index] * controller.Axis);
					index++;
				}
				else if (ComputeDistance(index) < 0.0f) {
					Vector3 current = follower.WorldPosition;
					for (int i = index - 1; i >= 0 && m_lockedDistances[i]; i--) {
						Controller d = m_controllers[i];
						current -= m_distances[i] * d.Axis;
						d.Set(this, current);
					}
					controller.Set(this, follower.WorldPosition);
					index++;
				}
				else {
					break;
				}
			}
		}

		// previous
		if (previous) {
			// The backward pass mirrors the forward one, starting at the gap just before the moved
			// controller.
			index = initialIndex - 1;
			while (index >= 0) {
				Controller controller = m_controllers[index];
				Controller follower = m_controllers[index + 1];
				// propagate connstrain on locked controllers
				if (m_lockedDistances[index]) {
					controller.Set(this, follower.WorldPosition - m_distances[index] * controller.Axis);
					index--;
				}
				else if (ComputeDistance(index) < 0.0f) {
					int i = index + 1;
					Vector3 current = controller.WorldPosition;
					// When a backward snap happens, the locked run after the pair is pushed
					// forward from the controller's position, keeping the stored distances.
					for (; i < m_lockedDistances.Count && m_lockedDistances[i]; i++) {
						Controller d = m_controllers[i + 1];
						current += m_distances[i] * d.Axis;
						d.Set(this, current);
					}
					follower.Set(this, controller.WorldPosition);
					index--;
				}
				else {
					break;
				}
			}
		}
		// Only unlocked gaps are recomputed; locked gaps keep their stored values.
		RefreshDistances();
	}

	private void RefreshDistances() {
		for (int i = 0; i < m_distances.Count; i++) {
			if (!m_lockedDistances[i]) {
				m_distances[i] = ComputeDistance(i);
			}
		}
	}

	#region IControllerListener

	/// <summary>
	/// Changes from controllers that are not in the chain are ignored.
	/// </summary>
	void IControllerListener.OnChanged(Controller controller) {
		int initialIndex = -1;
		for (int i = 0; i < m_controllers.Count; i++) {
			if (m_controllers[i] == controller) {
				initialIndex = i;
				break;
			}
		}
		if (initialIndex == -1) {
			return;
		}
		RefreshControllers(initialIndex, true, true);
	}

	#endregion

	private List<Controller> m_controllers;
	private ControlMode m_controlMode;
	private List<float> m_distances;
	private List<bool> m_lockedDistances;
	private List<Manipulator> m_measurementManipulators;
}

}
