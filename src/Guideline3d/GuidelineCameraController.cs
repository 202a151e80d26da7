/*
 * Extends the animated camera controller with per-frame input handling. Held shortcuts switch to
 * pan or orbit for a while. Toggled orbit, pan and zoom modes become current on a left mouse press
 * and are cleared on release. It also handles scroll-wheel and key zoom, and focusing on the
 * selection. The mode properties first call DisableAllCameraModes, so at most one toggle flag is
 * set after any setter. When a shortcut is released, CheckCameraModes brings the UI radio buttons
 * back in line with the remaining toggle.
 */
global using Guideline3d;
using LORREDOR.Input;
using LORREDOR.Utils;
using LORREDOR.UI.Interface;
using UnityEngine;

namespace Guideline3d
{
	[AddComponentMenu("Guideline3d/Camera/Guideline camera controller")]
	public class GuidelineCameraController : AnimatedCameraController
	{
		public float m_zoomSensitivity = 1.0f;
		public float m_maxZoomDelta = 2.0f;
		private bool m_enableMouseScrollZoom = true;
		
		/// <summary>
		/// Covers the toggle flags and both shortcut flags; m_focusCameraEnabled is not part of it.
		/// </summary>
		public bool AnyCameraModeEnabled => m_orbitCameraEnabled || m_panCameraEnabled || m_walkCameraEnabled || m_zoomCameraEnabled || m_animCameraEnabled || m_orbitCameraEnabledOnShortcut || m_panCameraEnabledOnShortCut;

		public bool EnableMouseScrollZoom
		{
			get { return m_enableMouseScrollZoom; }
			set { m_enableMouseScrollZoom = value; }
		}
		#region Initialisation

		// Use this for initialization
		protected override void Start ()
		{
			base.Start();	
			// The listener is built after base.Start and also listens to the item, zone, note,
			// import and edit modes, so camera input keeps working while those modes are active.
			m_cameraInputEventListener = new InputEventListener(InputController.Main, "default");
			m_cameraInputEventListener.AddInputModeToListen("cameraNav");
			m_cameraInputEventListener.AddInputModeToListen("itemCreation");
			m_cameraInputEventListener.AddInputModeToListen("guidelineImport");
			m_cameraInputEventListener.AddInputModeToListen("zoneCreation");
			m_cameraInputEventListener.AddInputModeToListen("noteCreation");
			m_cameraInputEventListener.AddInputModeToListen("modifyItem");
			m_cameraInputEventListener.AddInputModeToListen("rescaleItem");
		}

		// Will check consequences of release of specific camera mode (shortcut hotkey, mouse drag)
		void CheckCameraModes()
		{
			if (m_orbitCameraEnabled)
			{
				GuidelineUIManager.GetInstance().SynchOrbitCameraMode();	
				return;
			} 
			if (m_panCameraEnabled)
			{
				GuidelineUIManager.GetInstance().SynchPanCameraMode();	
				return;
			} 
			if (m_zoomCameraEnabled)
			{
				GuidelineUIManager.GetInstance().SynchZoomCameraMode();	
				return;
			} 
			if (m_walkCameraEnabled)
			{
				GuidelineUIManager.GetInstance().SynchWalkCameraMode();	
				return;
			}
			GuidelineUIManager.GetInstance().SetPreviouslySelectedRadioButton();
		}

		#endregion

		#region Camera behaviour
		
		// Update is called once per frame
		protected override void Update ()
		{
			base.Update();

			// pan cam shortcut
			if (m_cameraInputEventListener.GetInputEvent("enablePanCamera"))
			{
				if (!m_panCameraEnabledOnShortCut) {
					this.m_panCameraEnabledOnShortCut = true;
					this.SetCurrentMode<PanCameraMode>();
					GuidelineUIManager.GetInstance().SelectPanCameraModeRadioButton();
				}
			}
			else if (m_panCameraEnabledOnShortCut)
			{
				this.m_panCameraEnabledOnShortCut = false;
				CheckCameraModes();
			}
			
			// orbit cam shortcut only if not pan cam
			if (m_cameraInputEventListener.GetInputEvent("enableOrbitCamera") && !m_panCameraEnabledOnShortCut)
			{
				if (!m_orbitCameraEnabledOnShortcut) {
					this.m_orbitCameraEnabledOnShortcut = true;
					this.SetCurrentMode<OrbitCameraMode>();
					GuidelineUIManager.GetInstance().SelectOrbitCameraModeRadioButton();
				}
			}
			else if (m_orbitCameraEnabledOnShortcut)
			{
				this.m_orbitCameraEnabledOnShortcut = false;
				if (!m_panCameraEnabledOnShortCut)
				{
					CheckCameraModes();
				}
			}

			// Press-to-drag: a left press, outside item creation and guideline import, makes orbit
			// current. A left release in cameraNav clears the current mode again.
			if (m_orbitCameraEnabled)
			{
				if (!m_inputController.IsInputModeActive("itemCreation") && !m_inputController.IsInputModeActive("guidelineImport") && m_cameraInputEventListener.GetInputEvent(InputEventType.MouseButtonDown, MouseButton.Left))
				{
					this.SetCurrentMode<OrbitCameraMode>();
				}
				if (m_inputController.IsInputModeActive("cameraNav") && m_cameraInputEventListener.GetInputEvent(InputEventType.MouseButtonUp, MouseButton.Left))
				{
					this.SetCurrentModeNull();
				}
			}

			if (m_panCameraEnabled)
			{
				if (!m_inputController.IsInputModeActive("itemCreation") && !m_inputController.IsInputModeActive("guidelineImport") && m_cameraInputEventListener.GetInputEvent(InputEventType.MouseButtonDown, MouseButton.Left))
				{
					this.SetCurrentMode<PanCameraMode>();
				}
				if (m_inputController.IsInputModeActive("cameraNav") && m_cameraInputEventListener.GetInputEvent(InputEventType.MouseButtonUp, MouseButton.Left))
				{
					this.SetCurrentModeNull();
				}
			}

			if (m_zoomCameraEnabled)
			{
				if (!m_inputController.IsInputModeActive("itemCreation") && !m_inputController.IsInputModeActive("guidelineImport") && m_cameraInputEventListener.GetInputEvent(InputEventType.MouseButtonDown, MouseButton.Left))
				{
					this.SetCurrentMode<ZoomCameraMode>();				
				}
				if (m_inputController.IsInputModeActive("cameraNav") && m_cameraInputEventListener.GetInputEvent(InputEventType.MouseButtonUp, MouseButton.Left))
				{
					this.SetCurrentModeNull();
				}
			}
			
			// handle mouse scroll (1st priority)
			if (m_enableMouseScrollZoom && !m_isInTransition)
			{
				if (UIMainController.Instance.IsMouseOverScreen() && !UIMainController.Instance.DidAnyPointerHitUI)
				{
					float scrollInput = Input.GetAxis("Mouse ScrollWheel");
					if (Mathf.Abs(scrollInput) > Mathf.Epsilon)
					{
						// cast a ray in 3d scene
						PickInfo mouseHoverPickInfo = ManipulationsManager.GetInstance().GetMouseHoverPickInfo();

						// translate along view direction
						if (mouseHoverPickInfo.collider != null)
						{
							Vector3 objectSpaceOrigin = m_transform.position;
							Vector3 ray = mouseHoverPickInfo.pickPoint - objectSpaceOrigin;
									
							// scroll up (in) or down (out)
							Vector3 deltaDistanceAlongRay = scrollInput * m_zoomSensitivity * ray;
							
							// clamp delta to always have the same distance no matter how far from what we target
							deltaDistanceAlongRay = Mathf.Min(deltaDistanceAlongRay.magnitude, m_maxZoomDelta) * deltaDistanceAlongRay.normalized; 
							
							Vector3 cameraForwardDirection = m_transform.forward;

							// This is the forward depth left between the camera and the pick point
							// after the move, minus the near-plane distance. Zooming in is allowed
							// only while it stays positive, so the point cannot end up closer than
							// the near plane. Zooming out is always allowed.
							float deltaNormalizedInRay = Vector3.Dot(ray - deltaDistanceAlongRay - m_camera.nearClipPlane * cameraForwardDirection, cameraForwardDirection);
							if (deltaNormalizedInRay > 0.0f || scrollInput < 0.0f)
							{
								m_transform.Translate(deltaDistanceAlongRay, Space.World);
								// The axis marker is scaled by the pick point's depth in front of
								// the camera, divided by the near-plane distance.
								float size = Vector3.Dot(mouseHoverPickInfo.pickPoint - m_transform.position, m_transform.forward) * (0.001f / m_camera.nearClipPlane);
								DrawUtils.DrawAxis(mouseHoverPickInfo.pickPoint, size);	
							}
						}	
					}					
				}
				// Key zoom moves one m_zoomSensitivity step along forward, with no pick or clamp.
				// It shares the scroll-zoom enable and transition checks.
				if (m_cameraInputEventListener.GetInputEvent("zoomIncrement"))
				{
					m_transform.Translate(m_zoomSensitivity * m_transform.forward, UnityEngine.Space.World);
				}
				else if (m_cameraInputEventListener.GetInputEvent("zoomDecrement"))
				{
					m_transform.Translate(-m_zoomSensitivity * m_transform.forward, UnityEngine.Space.World);
				}	
			}

			// handle shortcuts if no input mode active			
			if (m_cameraInputEventListener.GetInputEvent("focusOnSelection"))
			{
				// Focusing needs at least one selected node; with an empty selection the shortcut
				// does nothing.
				if (ManipulationsManager.GetInstance().SelectedNodes.Count > 0)
				{
					FocusOnScene(ViewOrientation.Custom);
				}
			}
		}
		
		#endregion

		#region Camera modes activation

		public bool OrbitCameraEnabled
		{

			get {return m_orbitCameraEnabled;}
			// Setting true only arms orbit; it becomes current on the next left press. Setting
			// false leaves every mode disabled.
			set 
			{
				DisableAllCameraModes();
				m_orbitCameraEnabled = value;
			}
		}

		public bool PanCameraEnabled
		{

			get {return m_panCameraEnabled;}
			set
			{
				DisableAllCameraModes();
				m_panCameraEnabled = value;
			}
		}

		public bool WalkCameraEnabled
		{

			get {return m_walkCameraEnabled;}
			set 
			{
				DisableAllCameraModes();
				m_walkCameraEnabled = value;	
	
				// Walk becomes current at once and turns scroll zoom off, because scroll would
				// also move the transform.
				if (m_walkCameraEnabled)
				{
					this.SetCurrentMode<WalkCameraMode>();
					m_enableMouseScrollZoom = false;
				}
			}
		}

		public bool ZoomCameraEnabled
		{

			get {return m_zoomCameraEnabled;}
			set 
			{
				DisableAllCameraModes();
				m_zoomCameraEnabled = value;
			}
		}	

		public bool AnimCameraEnabled
		{
			get {return m_animCameraEnabled;}
			set 
			{ 
				// prevent double toggling (can lead to bug with anim camera if selection is empty and waypoints list is not)
				if (m_animCameraEnabled != value)
				{
					DisableAllCameraModes();
					m_animCameraEnabled = value;

					// Anim mode becomes current immediately, and scroll zoom is off while the
					// animation drives the camera.
					if (m_animCameraEnabled)
					{
						this.SetCurrentMode<AnimCameraMode>();	
						m_enableMouseScrollZoom = false;
					}
				}
			}			
		}

		public bool FocusItemCameraEnabled
		{
			get {return m_focusCameraEnabled;}
			set 
			{ 
				DisableAllCameraModes();
				m_focusCameraEnabled = value;

				if (m_focusCameraEnabled)
				{
					this.SetCurrentMode<FocusItemCameraMode>();	
					m_enableMouseScrollZoom = false;
				}
			}			
		}
		
		/// <summary>
		/// Clears every toggle flag, restores scroll zoom and clears the current mode. The two
		/// shortcut flags are left as they are.
		/// </summary>
		public void DisableAllCameraModes()
		{
			m_orbitCameraEnabled = false;
			m_panCameraEnabled = false;
			m_walkCameraEnabled = false;
			m_zoomCameraEnabled = false;
			m_focusCameraEnabled = false;
			// The flag is cleared before the main controller's setter is called. When that
			// controller is this instance, its guard finds the value unchanged and returns, which
			// prevents recursion.
			if (m_animCameraEnabled)
			{
				m_animCameraEnabled = false;
				((GuidelineCameraController)CameraController.Main).AnimCameraEnabled = false;
			}
									
			m_enableMouseScrollZoom = true;			
			this.SetCurrentModeNull();
		}	
		#endregion
		
		#region Data members
		private bool m_orbitCameraEnabled = false;
		private bool m_panCameraEnabled = false;
		private bool m_walkCameraEnabled = false;
		private bool m_zoomCameraEnabled = false;
		private bool m_animCameraEnabled = false;
		private bool m_focusCameraEnabled = false;	
		
		// shortcut modifiers
		private bool m_orbitCameraEnabledOnShortcut = false;
		private bool m_panCameraEnabledOnShortCut = false;
		
		#endregion
	}
}
