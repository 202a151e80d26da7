using System;
using UnityEngine;
using UnityEngine.UI;
using LORREDOR.UI.Interface;

namespace LORREDOR.UI
{
	/// <summary>
	/// World-space label along a measured segment, reoriented and rescaled every LateUpdate to stay
	/// readable and fit its line.
	/// </summary>
	public class MeasureLabel : MonoBehaviour, IMeasureLabel
	{
		public Vector3 startPosition;
		public Vector3 endPosition;
		public Vector3 normal = Vector3.up;
		public Orientation orientation;

		public GraphicRaycaster gr;
		public Text label;
		public MeasureButton mb;

		private bool _drawInFront;

		public string Text { set { label.text = value; } }
		public Vector3 StartPosition { set { startPosition = value; } }
		public Vector3 EndPosition { set { endPosition = value; } }
		public Vector3 Normal { set { normal = value; } }
		public Orientation Orientation { set { orientation = value; } }
		public bool DrawInFront
		{
			set
			{
				_drawInFront = value;
				// Null restores each graphic's default material.
				label.material = value ? UIMainController.Instance.MeasureLabelController.NoZTextMaterial : null;
				mb.editImage.material = value ? UIMainController.Instance.MeasureLabelController.NoZTextMaterial : null;
				mb.delete.GetComponent<Image>().material = value ? UIMainController.Instance.MeasureLabelController.NoZTextMaterial : null;
			}
		}

		private int _pixelSize = 15;
		public int PixelSize
		{
			set
			{
				_pixelSize = value;
				// Font is rendered at UPSCALING times the pixel size and LateUpdate divides the
				// scale by UPSCALING, so 15 gives a 30-point font drawn at most 15 screen pixels
				// high.
				label.fontSize = _pixelSize * UPSCALING;
			}
		}

		private Color _color = Color.black;
		public Color Color
		{
			set
			{
				_color = value;
				label.color = value;
			}
		}

		public bool IsEnabled
		{
			set
			{
				if (gameObject != null)
				{
					gameObject.SetActive(value);
				}
			}
		}

		public event Action OnEdit;
		public event Action OnDelete;

		public Camera _view;
		private bool _disposed;
        private const int UPSCALING = 2;
        private const int LINE_FREE_SPACE_ON_BORDER = 8;

        public bool EnableEdit
		{
			set
			{
				mb.enableEdit = value;
				// The raycaster is on only when edit or delete is enabled, so a plain label takes
				// no pointer hits.
				gr.enabled = mb.enableEdit || mb.enableDelete;
			}
		}

		public bool EnableDelete
		{
			set
			{
				mb.enableDelete = value;
				gr.enabled = mb.enableEdit || mb.enableDelete;
			}
		}

		public bool Hover { get { return mb.Hover; } }

		public Vector3 sStart, sEnd;

		private void Awake()
		{
			label.fontSize = _pixelSize * UPSCALING;
			label.color = _color;
			gr.enabled = mb.enableEdit || mb.enableDelete;

			_view = Camera.main;

			mb.edit.onClick.AddListener(() => {
				if (OnEdit != null)
				{
					OnEdit();
				}
			});
			mb.delete.onClick.AddListener(() => {
				if (OnDelete != null)
				{
					OnDelete();
				}
			});
		}

        private void LateUpdate()
        {
            var rect = label.GetComponent<RectTransform>().rect;
			float refDist = rect.width;
			// Zero-width text would divide by zero in the scale below; skip this frame.
			if (Math.Abs(refDist) < float.Epsilon)
			{
				return;
			}

			_view = CameraController.Main.Camera;

			// Set up the label transform

			// Put the label to the middle of the line
			transform.position = 0.5f * (startPosition + endPosition);

			// compute 2D coordinates to align the label along the 2d line visible
			var start = _view.transform.InverseTransformPoint(startPosition);
			var end = _view.transform.InverseTransformPoint(endPosition);
			// Slide end along its view ray to start's depth so the two give the on-screen
			// direction at one depth; an end in the camera plane just takes start's depth.
			if (Mathf.Abs(end.z) > Mathf.Epsilon)
			{
				end *= (start.z / end.z);
			}
			else
			{
				end.z = start.z;
			}

			start = _view.transform.TransformPoint(start);
			end = _view.transform.TransformPoint(end);


			// compute default orientation depending on the line depth position.
			switch (orientation)
			{
				case Orientation.View:
				{
					// Orient it along the line facing the label upward in screen space (world oppsite vector)
					if (!_drawInFront)
					{
						transform.LookAt(endPosition, Vector3.Cross(normal, endPosition - startPosition).normalized);
					}
					else
					{
						// Drawn in front: follow the projected on-screen direction with camera up.
						transform.LookAt(transform.position + end - start, _view.transform.up);
					}
					break;
				}
				case Orientation.Plane:
				{
					// Orient it along the line facing the label upward in plane space (world normal vector)
					transform.LookAt(endPosition, Vector3.Cross(normal, endPosition - startPosition).normalized);
					break;
				}
			}

			// align top of text toward up direction
			transform.Rotate(0, -90, 0, Space.Self);
			// reorient it upward : In case the text is upside down
			if (_view.transform.InverseTransformDirection(transform.up).y < 0)
			{
				transform.Rotate(180, 0, 0, Space.Self);
			}
			// reorient it toward to view direction : In case the text is backward
			if (_view.transform.InverseTransformDirection(transform.forward).z < 0)
			{
				transform.Rotate(0, 180, 0, Space.Self);
			}

			// compute scale
			float unityToPixel = 2f * Mathf.Tan(0.5f * _view.fieldOfView * Mathf.Deg2Rad) * _view.transform.InverseTransformPoint(transform.position).z / UIMainController.RealScreenHeight / UPSCALING;
			float scale = 1;
			if (orientation == Orientation.Plane)
			{
				// Text width fills 80% of the world length of the line.
				scale = (startPosition - endPosition).magnitude * 0.8f / refDist;
			}
			else if (orientation == Orientation.View)
			{
				// label lenght should be no more than half of the line (to avoid problem when text is too big to be drawn inside the line)
				refDist /= 2f;
				// label length should not be larger than the on-screen line length (avoid that label is larger than line in screen space)
				float lineLength = Mathf.Max(1, (_view.WorldToScreenPoint(endPosition) - _view.WorldToScreenPoint(startPosition)).magnitude - 2 * LINE_FREE_SPACE_ON_BORDER);
				// The halved text width maps onto the on-screen line length minus
				// LINE_FREE_SPACE_ON_BORDER per end, floored at 1 pixel.
				scale = unityToPixel * lineLength / refDist;
			}

			// Capping at unityToPixel keeps text from exceeding its nominal pixel size, however
			// long the line is.
			transform.localScale = Mathf.Min(scale, unityToPixel) * Vector3.one;
		}
        
        private void OnDestroy()
        {
            _disposed = true;
        }

        /// <summary>
        /// Repeat calls, or calls after the object was destroyed, do nothing; handlers are cleared
        /// before destruction.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;

            OnEdit = null;
			OnDelete = null;
			Destroy(gameObject);
		}
	}
}
