using System;
using UnityEngine;
using LORREDOR.UI.Interface;
using LORREDOR.Utils;
using LORREDOR;

namespace Guideline3d
{
	[AddComponentMenu("LORREDOR/Camera/Modes/Anim camera mode")]
	public class AnimCameraMode : CameraMode
	{
		#region Data members

		public float m_maxCameraLinearSpeed = 3.0f;
		public float m_minCameraLinearSpeed = 0.01f;
		public float m_slowDownStartDistance = 3.0f;
		
		public float m_maxCameraAngularSpeed = 20.0f;
		public float m_minCameraAngularSpeed = 0.5f;
		public float m_slowDownAngularDelta = 10.0f;
		
		public float m_cameraFovInterpolationSpeed = 5.0f;
		public float m_cameraNearInterpolationSpeed = 0.2f;

		public bool m_useCustomFrameRate = false;
		public float m_customFrameRate = 30;
		private AnimatedCameraController m_animatedCameraController;
		
		// camera pos/rot/fov field of view and near clip plane interpolation
		private CameraWayPoint m_currentWayPoint;
		private CameraWayPoint m_lastWayPoint = null;
		
		// interpolation tyoe used during the camera animation
		enum InterpolationMode {POSITION, ROTATION, FOV, NEAR_CLIP_PLANE};
		private InterpolationMode m_interpolationMode;
		
		// custom time for each step (use independently from FPS if desired)
		private float m_customTimeStep;

		private Action<bool> m_onFrameCompletedCallback;
		
		#endregion

		#region Utils
		
		/// <summary>
		/// Invoked with false after every frame step and with true when the path ends.
		/// </summary>
		public void AddOnFrameCompletedCallback(Action<bool> callback)
		{
			if (m_onFrameCompletedCallback == null)
			{
				m_onFrameCompletedCallback = callback;
			}
			else
			{
				m_onFrameCompletedCallback += callback;
			}
		}

		#endregion
		#region Activation and Deactivation
		public override void Enable()
		{
			base.Enable();

			// we override any locally given framerate if fps is negative otherwise we use it 
			if (m_customFrameRate > 0)
			{
				m_customTimeStep = 1 / m_customFrameRate;
			}
			else if (m_useCustomFrameRate)
			{
				m_useCustomFrameRate = false;
			}

			if (m_animatedCameraController == null) 
			{
				// The controller must be an AnimatedCameraController; otherwise the cast yields
				// null and the next line throws.
				m_animatedCameraController = m_cameraController as AnimatedCameraController;
			}

			// Init animation wayPoints and get first waypoint of the list			
			m_currentWayPoint = m_animatedCameraController.Selected;

			// Use a default camera if no waypoint selected or available
			if (m_currentWayPoint == null)
			{
				m_animatedCameraController.Selected = m_animatedCameraController.GetAnimWayPoint(0);
				m_currentWayPoint =  m_animatedCameraController.Selected;
			}

			if (m_currentWayPoint != null)
			{		
				// The camera's current state becomes the start of the first leg, so the animation
				// begins from wherever the camera is.
				m_lastWayPoint = new CameraWayPoint(string.Empty, m_transform.position, m_transform.rotation, m_cameraController.HorizontalFov, m_cameraController.Camera.nearClipPlane);	
				
				// create wayPoints accordingly for future transitions
				InitInterpolationMode();
			}
		}	
		#endregion
		
		#region Interpolation
		/// <summary>
		/// Constant speed, slowed within m_slowDownStartDistance of either end of the leg. The
		/// floor is the leg length times the minimum speed: a 10-unit leg gives 0.1. At 1.5 units
		/// from an end with a distance of 3: Lerp(0.1, 3, 0.5) = 1.55 units/s. A step that would
		/// overshoot snaps to the waypoint instead.
		/// </summary>
		private void InterpolatePosition()
		{
			Vector3 objectSpaceOrigin = m_transform.position;			
			Vector3 ray = m_currentWayPoint.position - objectSpaceOrigin;
			
			float norm = ray.magnitude;
			float nominalRayNorm = (m_currentWayPoint.position - m_lastWayPoint.position).magnitude ;
						
			if (norm > Mathf.Epsilon)
			{				
				ray /= norm;
				
				float speed = m_maxCameraLinearSpeed;
                float normalisedTraveledDistance = (objectSpaceOrigin - m_lastWayPoint.position).magnitude;
					
				float min = Mathf.Min(norm, normalisedTraveledDistance); // we can be close to target from start(nth recall) or close to start during the move
				if (min <= m_slowDownStartDistance)
				{
					speed = Mathf.Lerp(nominalRayNorm * m_minCameraLinearSpeed, m_maxCameraLinearSpeed, min / m_slowDownStartDistance); // normalized distance traveled
				}
								
				float dt = m_useCustomFrameRate ? m_customTimeStep : Time.smoothDeltaTime;
				float d = speed * dt;
				
				if (d < norm)
				{						
					m_transform.position = m_transform.position + d * ray; 					
					
					// linear interpolation of camera
					float t = Mathf.Sqrt((m_transform.position - m_lastWayPoint.position).sqrMagnitude / (m_currentWayPoint.position - m_lastWayPoint.position).sqrMagnitude);					
					m_transform.rotation = Quaternion.Slerp(m_lastWayPoint.rotation, m_currentWayPoint.rotation, t);
					m_cameraController.HorizontalFov = Mathf.Lerp(m_lastWayPoint.fov, m_currentWayPoint.fov, t);
					m_cameraController.Camera.nearClipPlane = Mathf.Lerp(m_lastWayPoint.nearClipPlane, m_currentWayPoint.nearClipPlane, t);
				}
				else
				{
					GoToNextWaypoint();
				}

			}
			else
			{
				GoToNextWaypoint();
			}
		}
		
		/// <summary>
		/// Yaw is applied around world up from the horizontal right vectors, and pitch around the
		/// local right axis. The axis with the smaller total angle is slowed by the ratio so both
		/// finish together. For example, with totalV 30 and totalH 60, alphaV = alphaH * 0.5.
		/// </summary>
		private void InterpolateRotation()
		{
			// lastRotForward -> nextRotForward 1st then we apply rotation to initial basis
			Vector3 lastRotForward = m_lastWayPoint.rotation * Vector3.right;
			Vector3 nextRotForward = m_currentWayPoint.rotation * Vector3.right;
			Vector3 currentRotForward = m_transform.right;
			
			Vector3 lastForward = m_lastWayPoint.rotation * Vector3.forward;
			Vector3 nextForward = m_currentWayPoint.rotation * Vector3.forward;
			Vector3 currentForward = m_transform.forward;
			
			Vector3 lastRotForward2d = new Vector3(lastRotForward.x, 0, lastRotForward.z).normalized;
			Vector3 nextRotForward2d = new Vector3(nextRotForward.x, 0, nextRotForward.z).normalized;
			Vector3 currentRotForward2d = new Vector3(currentRotForward.x, 0, currentRotForward.z).normalized;
			
			// Use cross product to get direction of y interpolation
			float leftOrRight = Mathf.Sign(Vector3.Cross(lastRotForward2d, nextRotForward2d).y);				
			
			// Get angles between start(x, z) end(x, z), and current(xz), and (start, end)
			float totalH = Vector3.Angle(lastRotForward2d, nextRotForward2d); 
			float currentH = Vector3.Angle(currentRotForward2d, nextRotForward2d);
			float capturedH = Vector3.Angle(lastRotForward2d, currentRotForward2d);
						
			// Transform rotate around pivot (unit z vector) so it transforms into last x z rot in [last, next] rotation					
			Quaternion rot = Quaternion.FromToRotation(currentRotForward2d, nextRotForward2d);
			// The vector is rotated as a pure quaternion, q v q⁻¹, to remove the yaw difference
			// before pitch angles are compared.
			Quaternion q = new Quaternion(currentForward.x, currentForward.y, currentForward.z, 0);
			q = rot * q * Quaternion.Inverse(rot);
			currentForward = new Vector3(q.x, q.y, q.z);
						
			rot = Quaternion.FromToRotation(lastRotForward2d, nextRotForward2d);
			q = new Quaternion(lastForward.x, lastForward.y, lastForward.z, 0);
			q = rot * q * Quaternion.Inverse(rot);
			lastForward = new Vector3(q.x, q.y, q.z);	
			
			// Use dot product to get direction of x interpolation
			float upOrDown = Mathf.Sign(Vector3.Dot(Vector3.Cross(lastForward, nextForward), nextRotForward));	
			
			// Get angles between start(xy), end(xy), current(xy) and interpolated(start, end)
			float totalV = Vector3.Angle(lastForward, nextForward);
			float currentV = Vector3.Angle(currentForward, nextForward);
			float capturedV = Vector3.Angle(lastForward, currentForward);
			
			// Compute interpolated value for each pass 
			const float slowDownRatio = 4.0f; // slow down interpolation speed when we go slowDown% faster its end
			// The slowdown window is a quarter of the smaller total angle; 60° gives 15°.
			float slowDownH = Mathf.Abs(Mathf.Min(totalV, totalH)) / slowDownRatio; // in degrees
			float slowDownAngleMinH = Mathf.Min(Mathf.Abs(currentV), Mathf.Abs(capturedV));
			
			// Slow down y axis pass 
			float speedH = m_maxCameraAngularSpeed;
			if (slowDownAngleMinH <= slowDownH)
			{
				speedH = Mathf.Lerp(m_minCameraAngularSpeed, m_maxCameraAngularSpeed, slowDownAngleMinH / slowDownH);
			}
			
			// Slow down x axis pass
			float slowDownA = Mathf.Min(Mathf.Abs(currentH), Mathf.Abs(capturedH));
			float speedV = m_maxCameraAngularSpeed;

			if (slowDownA < m_slowDownAngularDelta)
			{
				speedV = Mathf.Lerp(m_minCameraAngularSpeed, m_maxCameraAngularSpeed, slowDownA / m_slowDownAngularDelta);
			}
						
			float speed = Mathf.Min(speedH, speedV);
			float dt = m_useCustomFrameRate ? m_customTimeStep : Time.smoothDeltaTime;
			float alphaV = speed * dt;
			float alphaH = speed * dt;

			if (totalV > totalH)
			{
				alphaH *= Mathf.Abs(totalH / totalV);
			}
			else
			{
				alphaV *= Mathf.Abs(totalV / totalH);
			}

			bool rotateV = false;
			bool rotateH = false;
			
			// Rotate along x(up or down) axis first in a certain dir
		
			if (Mathf.Abs(currentH) > alphaH)
			{	
				m_transform.Rotate(Vector3.up, leftOrRight * alphaH, Space.World);
				rotateH = true;
			}

			// Rotate along y(right then left) axis, then 
			if (Mathf.Abs(currentV) > alphaV)
			{
				m_transform.Rotate(Vector3.right, upOrDown * alphaV, Space.Self);
				rotateV = true;
			}

			
			// compute t for interpolating camera
			if (rotateV || rotateH)
			{
				// Progress is measured on the axis with the larger total angle.
				float t = 0.0f;
				if (totalV > totalH)
				{
					t = 1 - Mathf.Abs(currentV / totalV);
				}
				else
				{
					t = 1 - Mathf.Abs(currentH / totalH);
				}
				
				// interpolate camera
				m_transform.position = Vector3.Lerp(m_lastWayPoint.position, m_currentWayPoint.position, t);
				m_cameraController.HorizontalFov = Mathf.Lerp(m_lastWayPoint.fov, m_currentWayPoint.fov, t);
				m_cameraController.Camera.nearClipPlane = Mathf.Lerp(m_lastWayPoint.nearClipPlane, m_currentWayPoint.nearClipPlane, t);
			}
			else
			{
				GoToNextWaypoint();
			}
		}
		
		private void InterpolateFov()
		{
			// FOV prioritary
			float totalFOV = m_currentWayPoint.fov - m_cameraController.HorizontalFov;		
			float dt = m_useCustomFrameRate ? m_customTimeStep : Time.smoothDeltaTime;
			
			// Constant FOV speed in the direction of the target. The other values follow t, the
			// fraction of the FOV change already covered.
			float fovStep = Mathf.Sign(totalFOV) * m_cameraFovInterpolationSpeed * dt;
			
			if (Mathf.Abs(totalFOV) > Mathf.Abs(fovStep))
			{
				m_cameraController.HorizontalFov = m_cameraController.HorizontalFov + fovStep;
				float t = Mathf.Abs((m_cameraController.HorizontalFov - m_lastWayPoint.fov) / (m_currentWayPoint.fov - m_lastWayPoint.fov));
				m_transform.position = Vector3.Lerp(m_lastWayPoint.position, m_currentWayPoint.position, t);
				m_transform.rotation = Quaternion.Slerp(m_lastWayPoint.rotation, m_currentWayPoint.rotation, t);
				m_cameraController.HorizontalFov = Mathf.Lerp(m_lastWayPoint.fov, m_currentWayPoint.fov, t);
				m_cameraController.Camera.nearClipPlane = Mathf.Lerp(m_lastWayPoint.nearClipPlane, m_currentWayPoint.nearClipPlane, t);
			}
			else
			{
				GoToNextWaypoint();
			}
		}
		
		private void InterpolateNearClipPlane()
		{
			float totalNear = m_currentWayPoint.nearClipPlane - m_cameraController.Camera.nearClipPlane;
			float dt = m_useCustomFrameRate ? m_customTimeStep : Time.smoothDeltaTime;
			float nearStep = Mathf.Sign(totalNear) * m_cameraNearInterpolationSpeed * dt;
			
			if (Mathf.Abs(totalNear) > Mathf.Abs(nearStep))
			{
				m_cameraController.Camera.nearClipPlane = m_cameraController.Camera.nearClipPlane + nearStep;
				float t = Mathf.Abs((m_cameraController.Camera.nearClipPlane - m_lastWayPoint.nearClipPlane) / (m_currentWayPoint.nearClipPlane - m_lastWayPoint.nearClipPlane));
				m_transform.position = Vector3.Lerp(m_lastWayPoint.position, m_currentWayPoint.position, t);
				m_transform.rotation = Quaternion.Slerp(m_lastWayPoint.rotation, m_currentWayPoint.rotation, t);
				m_cameraController.HorizontalFov = Mathf.Lerp(m_lastWayPoint.fov, m_currentWayPoint.fov, t);
			}
			else
			{
				GoToNextWaypoint();
			}
		}
		
		/// <summary>
		/// Snaps exactly onto the target so rounding errors don't carry over to the next leg. At
		/// the end of the path, m_currentWayPoint stays null and GoToNextFrame does nothing until
		/// Enable runs again. Selected is reset to the first waypoint.
		/// </summary>
		public void GoToNextWaypoint()
		{
			Logger.Log("Go to next waypoint\n");
			
			// reset to next waypoint
			m_transform.position = m_currentWayPoint.position;
			m_transform.rotation = m_currentWayPoint.rotation;
			m_cameraController.HorizontalFov = m_currentWayPoint.fov;
			m_cameraController.Camera.nearClipPlane = m_currentWayPoint.nearClipPlane;
			
			// go to next camera
			m_lastWayPoint = m_currentWayPoint;
			m_currentWayPoint = m_animatedCameraController.GetNextCamera();
			
			// reached end of path
			if (m_currentWayPoint == null)
			{
				if (m_onFrameCompletedCallback != null)
				{
					m_onFrameCompletedCallback(true);
				}				
								
				// reinit with first wayPoint
				m_animatedCameraController.Selected = m_animatedCameraController.GetAnimWayPoint(0);
			}
			else
			{			
				// Next wayPoint found, init interpolation mode
				InitInterpolationMode();
			}
		}
		
		/// <summary>
		/// Chooses the quantity with the largest normalised gap: position per 1 unit, angle per
		/// 90°, FOV per 90, near plane per 4 units. For example, a 2-unit move (2.0) against a 45°
		/// turn (0.5) picks POSITION. When every gap is 0, POSITION is kept and the leg completes
		/// on the next frame.
		/// </summary>
		private void InitInterpolationMode()
		{
			// update waypoint selected
			m_animatedCameraController.Selected = m_currentWayPoint;
			
			const float slowDownPosThreshold = 1.0f;
			const float slowDownRotThreshold = 90.0f;
			
			float angle = Quaternion.Angle(m_transform.rotation, m_currentWayPoint.rotation);
			if (angle > 180.0f)
			{
				angle = 360.0f - angle;
			}
			
			// more amout to move the less iterations we have(if no motion we reach target instantly, pos oruentation fov and near have same weight) 
			float[] q = new float[4] {
				(m_transform.position - m_currentWayPoint.position).magnitude / slowDownPosThreshold,
				angle / slowDownRotThreshold,
				Mathf.Abs(m_cameraController.HorizontalFov - m_currentWayPoint.fov) / slowDownRotThreshold,
				Mathf.Abs(m_cameraController.Camera.nearClipPlane - m_currentWayPoint.nearClipPlane) / (slowDownPosThreshold * 4.0f),
			};
			
			float max = 0;
			m_interpolationMode = InterpolationMode.POSITION;
			
			for (int i = 0; i < 4; ++i)
			{
				float current = q[i];
				if (current > max)
				{
					max = current;
					m_interpolationMode = (InterpolationMode)i;
				}
			}
		}
		
		#endregion		
		#region Update loop		

		// Update is called once per frame
		protected override void Update ()
		{
			// Steps first, so the false callback sees the camera already updated for this frame.
			GoToNextFrame();

			if (m_onFrameCompletedCallback != null)
			{
				m_onFrameCompletedCallback(false);
			}
		}

		public void GoToNextFrame()
		{
			if (m_currentWayPoint != null)				
			{
				// listen what type of scene should be done first then compute the interpolation
				switch (m_interpolationMode)				
				{
				case InterpolationMode.POSITION:					
					InterpolatePosition();					
					break;
				case InterpolationMode.ROTATION:					
					InterpolateRotation();					
					break;
				case InterpolationMode.FOV:					
					InterpolateFov();					
					break;
				case InterpolationMode.NEAR_CLIP_PLANE:					
					InterpolateNearClipPlane();					
					break;					
				default:					
					break;
				}
			}
		}
		
		#endregion
	}
}
