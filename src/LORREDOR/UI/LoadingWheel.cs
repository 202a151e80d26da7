/*
 * Spins a loading image every frame and keeps it either projected onto a set world point or
 * centred on its parent.
 */
using LORREDOR.UI.Interface;
using UnityEngine;

namespace LORREDOR.UI
{
	public class LoadingWheel : MonoBehaviour
	{
		public float rotationSpeed = 360f;

		private Vector3 _worldPosition;
		private bool _useWorldPosition;

		public void SetWorldPosition(Vector3 worldPosition)
		{
			_worldPosition = worldPosition;
			_useWorldPosition = true;
			UIMainController.PositionSpriteOnScreen(transform, _worldPosition);
		}

		void Update ()
		{
			// Delta time is capped at 0.033 s, so at the default speed one frame turns it at most
			// about 11.9 degrees.
			transform.Rotate(0f, 0f, -rotationSpeed * Mathf.Min(0.033f, Time.deltaTime), Space.Self);
            if (_useWorldPosition)
            {
                UIMainController.PositionSpriteOnScreen(transform, _worldPosition);
            }
            else
            {
                transform.localPosition = Vector3.zero;
            }
            ApplicationFocusController.GetInstance().Refresh();
        }
	}
}
