using System;

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LORREDOR.Displayer.Note;

namespace LORREDOR.UI.Interface
{
	#region Notifications

	/// <summary>
	/// Abstract notification data.
	/// </summary>
	public class NotificationData
	{
		/// <summary>
		/// Text to be displayed in the notification.
		/// </summary>
		public string message;

		public NotificationData(string message)
		{
			this.message = message;
		}
	}

	/// <summary>
	/// Notification with specified notification level, with optional timeout.
	/// </summary>
	public class NotificationDataBasic : NotificationData
	{
		/// <summary>
		/// Notification level.
		/// </summary>
		public CommonEnums.NotificationLevel level;

		/// <summary>
		/// Time after the the notification will be cancelled. Default to 0: no cancelation.
		/// </summary>
		public float timeout;

		public NotificationDataBasic(CommonEnums.NotificationLevel level, string message, float timeout = 0f) : base(message)
		{
			this.level = level;
			this.timeout = timeout;
		}
	}

	/// <summary>
	/// Notification about an action in progress.
	/// </summary>
	public class NotificationDataLoading : NotificationData
	{

		/// <summary>
		/// If true, the user experience can cancell the notification. Default true.
		/// </summary>
		public bool cancellable = true;

		public NotificationDataLoading(string message) : base(message) { }

		public NotificationDataLoading(string message, bool cancellable) : base(message)
		{
			this.cancellable = cancellable;
		}
	}

	/// <summary>
	/// Notification indicating a download is in progress.
	/// Prevent URI leak in the downloaded file destination.
	/// Can have a generic message and a url to be processed when needed.
	/// </summary>
	public class NotificationDataDownload : NotificationData
	{

		/// <summary>
		/// The download URI.
		/// </summary>
		public string url;

		/// <summary>
		/// File name containing extension of the downloaded file.
		/// Deduced from the URI if not specified.
		/// </summary>
		public string fileName;

		/// <summary>
		/// If set, the downloaded data will be saved to the file instead of being provided to the requester.
		/// </summary>
		public byte[] data;

		public NotificationDataDownload(string message, string url, string fileName = "", byte[] data = null) : base(message)
		{
			this.url = url;
			this.fileName = fileName;
			this.data = data;
		}
	}

	#endregion

	/// <summary>
	/// Popup context for displaying a popup message and callbacks for all user answers.
	/// </summary>
	public class PopupContext
	{

		public string title;
		public string text;
		public Mode mode;
		public bool isModal = true;
		public object data;
		public System.Action okCallback;
		public System.Action cancelCallback;
		public System.Action cancelQuitCallback;
		public bool mustTranslate = true;

		public PopupContext()
		{
		}

		/// <summary>
		/// cancelQuitCallback is not a parameter; assign it separately.
		/// </summary>
		public PopupContext(string title, string text, Mode mode, bool isModal = true, object data = null, System.Action okCallback = null, System.Action cancelCallback = null, bool mustTranslate = true)
		{
			this.mustTranslate = mustTranslate;
			this.title = title;
			this.text = text;
			this.mode = mode;
			this.isModal = isModal;
			this.data = data;
			this.okCallback = okCallback;
			this.cancelCallback = cancelCallback;
		}

		/// <summary>
		/// Mode. The mode will define the displayed buttons.
		/// </summary>
		public enum Mode
		{
			Ok,
			OkCancel,
			YesNo,
			NoButton,
			Cancel
		}

	}

	/// <summary>
	/// User Interface global controller.
	/// </summary>
	public class UIMainController
	{

		private static UIMainController _instance;

		private IMouseCursor _mouseCursor;

		private ILibraryController _libraryController;

		private IPopupController _popupController;

		private ITooltipController _tooltipController;

		private ILoadingWheelController _loadingWheelController;

		private IInspectorPopupController _inspectorPopupController;

		private IMeasureLabelController _measureLabelController;

		private Transform _root;

		private Canvas _overlay;
		public Action<NoteController, Action, bool> SetEditedNoteAction;

		private Canvas _sceneIconCanvas;

		/// <summary>
		/// Created on first access, independent of any scene. The uiEnabled and editMode listeners
		/// are wired once, here.
		/// </summary>
		public static UIMainController Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new UIMainController();

					_instance.uiEnabled.OnValueChanged += (bool x) => {
						// Toggling uiEnabled needs RegisterRoot to have run and a
						// TooltipController component registered as the tooltip controller,
						// because TooltipCanvas reads it.
						_instance.EnableUICanvas(x);
						_instance.TooltipCanvas.enabled = x;
					};

					_instance.editMode.OnValueChanged += (x) =>
					{
						_instance.OnEditModeChanged(x);
					};
				}
				return _instance;
			}
		}

		public PropertyController<ApplicationRights> applicationRights = new PropertyController<ApplicationRights>();

		public PropertyController<bool> uiEnabled = new PropertyController<bool>(true);

		public PropertyController<SceneInfo> sceneInfo = new PropertyController<SceneInfo>();

		public PropertyController<EditMode> editMode = new PropertyController<EditMode>();

		public PropertyController<InterfaceMode> interfaceMode = new PropertyController<InterfaceMode>();


		public PropertyController<bool> displayCaptionLabels = new PropertyController<bool>();

		public PropertyController<Margins> margins = new PropertyController<Margins>();



		#region Toggles and actions

		/// <summary>
		/// Table of toggles currently activated.
		/// </summary>
		private Dictionary<ToggleName, bool> _toggles = new Dictionary<ToggleName, bool>();

		/// <summary>
		/// Table of triggered actions that we want the app to act by itself.
		/// </summary>
		private Dictionary<ActionName, Action> _actions = new Dictionary<ActionName, Action>();

		/// <summary>
		/// Table of functions to determine whether an action should be activated or not.
		/// </summary>
		private Dictionary<ActionName, Func<bool>> _activationFunctions = new Dictionary<ActionName, Func<bool>>();

		/// <summary>
		/// Table of triggered edit modes that we want the app to act by itself.
		/// </summary>
		private Dictionary<EditMode, Action> _editModes = new Dictionary<EditMode, Action>();

		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		public UIMainController()
		{
			// Starts with a no-op tooltip controller, so tooltips can be set before a real one
			// registers.
			_tooltipController = new DefaultTooltipController();
		}

		#region Mouse cursor

		/// <summary>
		/// Mouse cursor manipulator, implementing API to set mouse cursor state.
		/// </summary>
		public IMouseCursor Cursor
		{
			get { return _mouseCursor; }
		}

		/// <summary>
		/// Register a mouse cursor.
		/// </summary>
		/// <param name="mouseCursor">object implementing mouse cursor manipulator api</param>
		public void RegisterMouseCursor(IMouseCursor mouseCursor)
		{
			// Each Register method replaces the previous instance; the last registration wins.
			_mouseCursor = mouseCursor;
		}

		#endregion

		#region Library Controller

		/// <summary>
		/// Library displayer controller, implementing UI for managing the display of library items.
		/// </summary>
		public ILibraryController LibraryController
		{
			get { return _libraryController; }
		}

		/// <summary>
		/// Register a library displayer controller.
		/// </summary>
		/// <param name="controller">Library display controller</param>
		public void RegisterLibraryController(ILibraryController controller)
		{
			_libraryController = controller;
		}

		#endregion

		#region Popup Controller

		/// <summary>
		/// Set popup controller
		/// </summary>
		/// <param name="controller">Popup Controller</param>
		public void RegisterPopupController(IPopupController controller)
		{
			_popupController = controller;
		}

		#endregion

		#region Tooltip Controller

		/// <summary>
		/// tooltip controller, implementing UI controler for popup tooltip display.
		/// </summary>
		public ITooltipController TooltipController
		{
			get { return _tooltipController; }
		}

		/// <summary>
		/// Register a tooltip displayer controller.
		/// </summary>
		/// <param name="controller">Library display controller</param>
		public void RegisteTooltipController(ITooltipController controller)
		{
			_tooltipController = controller;
		}

		#endregion

		#region Loading wheel controller

		/// <summary>
		/// Loading wheel controller, implementing UI controller for displaying a temporary information window with a loading wheel.
		/// </summary>
		public ILoadingWheelController LoadingWheelController
		{
			get { return _loadingWheelController; }
		}

		/// <summary>
		/// Register a loading wheel controller.
		/// </summary>
		/// <param name="controller">Library display controller</param>
		public void RegisteLoadingWheelController(ILoadingWheelController controller)
		{
			_loadingWheelController = controller;
		}

		#endregion

		#region Inspector popup

		/// <summary>
		/// Inspector popup controller, implementing the UI for displaying temporary information on the inspector selection.
		/// </summary>
		public IInspectorPopupController InspectorPopupController
		{
			get { return _inspectorPopupController; }
		}

		/// <summary>
		/// Register the inspector popup controller.
		/// </summary>
		/// <param name="controller">Inspector popup controller</param>
		public void RegisteInspectorPopupController(IInspectorPopupController controller)
		{
			_inspectorPopupController = controller;
		}

		#endregion

		#region Measures label

		/// <summary>
		/// Measure labels controller, implementing the UI for displaying temporary labels on two points measures with the ruler.
		/// </summary>
		public IMeasureLabelController MeasureLabelController
		{
			get { return _measureLabelController; }
		}

		/// <summary>
		/// Register the measure label controller.
		/// </summary>
		/// <param name="controller">Measure label controller</param>
		public void RegisterMeasureLabelController(IMeasureLabelController controller)
		{
			_measureLabelController = controller;
		}

		#endregion

		#region View size

		/// <summary>
		/// Register the UI root.
		/// </summary>
		/// <param name="root">UI root</param>
		public void RegisterRoot(Transform root)
		{
			_root = root;
			// Inactive canvases are included, so MainCanvas is the first Canvas in hierarchy order
			// even if disabled. OverlayCanvas, SceneIconCanvas and EnableUICanvas need this call
			// first.
			MainCanvas = _root.GetComponentInChildren<Canvas>(true);
		}

		public Canvas MainCanvas
		{
			get; private set;
		}

		/// <summary>
		/// Overlay canvas , matching main canvas, with a higher priority, instantiated the first time it is requested.
		/// </summary>
		/// <returns>Overlay canvas</returns>
		public Canvas OverlayCanvas
		{
			get
			{
				// Built once, and again if Unity destroys it, because Unity's null check is true
				// for destroyed objects.
				if (_overlay == null)
				{
					_overlay = new GameObject("_OverlayCanvas").AddComponent<Canvas>();
					_overlay.renderMode = MainCanvas.renderMode;
					// One sorting step above the main canvas, so it draws on top.
					_overlay.sortingOrder = MainCanvas.sortingOrder + 1;
					_overlay.pixelPerfect = MainCanvas.pixelPerfect;

					CanvasScaler scaler = _overlay.gameObject.AddComponent<CanvasScaler>();
					CanvasScaler mainCanvasScaler = MainCanvas.gameObject.GetComponent<CanvasScaler>();
					scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
					scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
					scaler.referenceResolution = new UnityEngine.Vector2(1650f, 1050f);
					// A full match on height scales by screen height over 1050: a 2100-pixel-high
					// screen gives a factor of 2.
					scaler.matchWidthOrHeight = 1f;

					GraphicRaycaster raycaster = _overlay.gameObject.AddComponent<GraphicRaycaster>();
				}

				return _overlay;
			}
		}

		public Canvas SceneIconCanvas
		{
			get
			{
				if (_sceneIconCanvas == null)
				{
					_sceneIconCanvas = new GameObject("_SceneIconCanvas").AddComponent<Canvas>();
					_sceneIconCanvas.renderMode = MainCanvas.renderMode;
					// One step below the main canvas, so scene icons stay under the main UI. Only
					// the scale mode is copied from the main scaler.
					_sceneIconCanvas.sortingOrder = MainCanvas.sortingOrder - 1;
					_sceneIconCanvas.pixelPerfect = MainCanvas.pixelPerfect;

					CanvasScaler scaler = _sceneIconCanvas.gameObject.AddComponent<CanvasScaler>();
					CanvasScaler mainCanvasScaler = MainCanvas.gameObject.GetComponent<CanvasScaler>();
					scaler.uiScaleMode = mainCanvasScaler.uiScaleMode;

					GraphicRaycaster raycaster = _sceneIconCanvas.gameObject.AddComponent<GraphicRaycaster>();
				}

				return _sceneIconCanvas;
			}
		}

		public Canvas TooltipCanvas
		{
			// Assumes the registered tooltip controller is a TooltipController component; the
			// default controller is not one.
			get { return (TooltipController as TooltipController).GetComponent<Canvas>(); }
		}

		#endregion

		/// <summary>
		/// Returns true if a UI element (interactable) is under the mouse.
		/// </summary>
		public bool DidAnyPointerHitUI
		{
			get
			{
				// Needs an EventSystem in the scene. True over any GameObject hit by a raycaster,
				// interactable or not.
				return UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();
			}
		}

		/// <summary>
		/// Check if the mouse is over the screen
		/// </summary>
		public bool IsMouseOverScreen()
		{
			Rect screenRect = new Rect(0, 0, Screen.width, Screen.height);
			// Rect.Contains treats the max edges as exclusive, so x == Screen.width counts as
			// outside.
			if (!screenRect.Contains(UnityEngine.Input.mousePosition))
				return false;
			return true;
		}

		/// <summary>
		/// Real screen width in pixels. Updated in [CameraController.SetViewport]
		/// </summary>
		public static int RealScreenWidth { get; set; }

		/// <summary>
		/// Real screen height in pixels. Updated in [CameraController.SetViewport]
		/// </summary>
		public static int RealScreenHeight { get; set; }
		/// <summary>
		/// Switch the display mode on the UI canvas (on or off).
		/// </summary>
		public void EnableUICanvas(bool enable)
		{
			// Canvases on inactive GameObjects are skipped and keep their state.
			foreach (var canvas in _root.GetComponentsInChildren<Canvas>())
			{
				canvas.enabled = enable;
			}
		}

		/// <summary>
		/// Localize method register.
		/// </summary>
		private TextProcessing _localize;

		/// <summary>
		/// Definition of the local function delegate.
		/// </summary>
		/// <returns>Localized text.</returns>
		/// <param name="text">Text to localize</param>
		public delegate string TextProcessing(string text);

		/// <summary>
		/// Register the concrete localize function.
		/// </summary>
		/// <param name="method">Concrete localize function.</param>
		public void RegisterLocalizeDelegate(TextProcessing method)
		{
			_localize = method;
		}

		/// <summary>
		/// Event to be triggered to initiate an user interface action.
		/// </summary>
		public event Action<ActionName> OnClick;

		/// <summary>
		/// Event to be triggered to initiate a user interface state change.
		/// </summary>
		public event Action<ToggleName, bool> OnToggleChanged;

		/// <summary>
		/// Trigger an action asked by the user. It can be an action that we want to execute ourselve.
		/// </summary>
		/// <param name="name">Action name.</param>
		public void TriggerAction(ActionName name)
		{
			// Subscribers run first, then the registered action; both run for the same name.
			if (OnClick != null)
				OnClick(name);

			if (_actions.ContainsKey(name))
			{
				_actions[name]();
			}
		}

		/// <summary>
		/// Trigger a change of toggle. A toggle are persistent and have two states.
		/// It can be a toggle that we want to execute ourselve.
		/// The event OnToggleChanged is only triggered in case of changement of state of the toggle.
		/// </summary>
		/// <param name="name">Toggle name.</param>
		/// <param name="on">Toggle state to set.</param>
		public void TriggerToggle(ToggleName name, bool on)
		{
			// Change only if the state change
			if (_toggles.ContainsKey(name) && _toggles[name] == on)
				return;

			// A toggle seen for the first time always fires the event, even when set to false.
			_toggles[name] = on;

			if (OnToggleChanged != null)
				OnToggleChanged(name, on);
		}

		/// <summary>
		/// Check the function to decide if an action should be activated or not.
		/// </summary>
		/// <returns><c>true</c>, if activation function was checked, <c>false</c> otherwise.</returns>
		/// <param name="name">Name.</param>
		public bool CheckActivation(ActionName name)
		{

			// An action with no activation function is always enabled.
			return (!_activationFunctions.ContainsKey(name) || _activationFunctions[name]());
		}

		/// <summary>
		/// Change the state of a toggle. A toggle are persistent and have two states.
		/// </summary>
		/// <param name="name">Toggle name.</param>
		public void TriggerToggle(ToggleName name)
		{
			// Unknown toggles read as false, so the first flip turns them on.
			TriggerToggle(name, !GetToggleState(name));
		}

		/// <summary>
		/// Return the state of a toggle.
		/// </summary>
		/// <param name="toggle">Toggle name.</param>
		public bool GetToggleState(ToggleName toggle)
		{
			bool val;
			if (_toggles.TryGetValue(toggle, out val))
			{
				return val;
			}

			return false;
		}

		/// <summary>
		/// Register a listener to a triggered action name. It can be an action that we want to execute ourselve.
		/// </summary>
		/// <param name="name">Action name.</param>
		/// <param name="callback">function to execute.</param>
		public void SetActionListener(ActionName name, Action callback)
		{
			// One callback per name: a new one replaces the old, and null unregisters.
			_actions[name] = callback;
			if (callback == null)
			{
				_actions.Remove(name);
			}
		}

		/// <summary>
		/// Register a listener to a triggered editmode name. It can be an action a change of edit mode that we want to execute ourselve.
		/// </summary>
		/// <param name="name">Edit mode name.</param>
		/// <param name="callback">function to execute.</param>
		public void SetEditModeListener(EditMode name, Action callback)
		{
			_editModes[name] = callback;
			if (callback == null)
			{
				_editModes.Remove(name);
			}
		}

		public void SetActivationFunction(ActionName name, Func<bool> activationFunction)
		{
			// Null is ignored, so a registered activation function cannot be removed this way.
			if (activationFunction != null)
			{
				_activationFunctions[name] = activationFunction;
			}
		}

		protected void OnEditModeChanged(EditMode mode)
		{
			if (_editModes.ContainsKey(mode))
			{
				_editModes[mode]();
			}
		}

		/// <summary>
		/// Display a popup with buttons and call back on user validation.
		/// </summary>
		/// <param name="context">Popup title, message, mode, modality, data and callbacks.</param>
		/// <param name="skin">Popup skin, default = Default(regular), [Local]Warning (bullet with skull), [Local]Error (exclamation mark), [Local]Work in progress .</param>
		public GameObject DisplayPopup(PopupContext context, PopupSkin skin = PopupSkin.Default)
		{
			if (_popupController == null)
			{
				Debug.LogError("No popup controller declared");
			}
			else
			{
				return _popupController.DisplayPopup(context, skin);
			}
			// Callers must handle null when no popup controller is registered.
			return null; //internal error, no controller.
		}

		/// <summary>
		/// Localize the specified text.
		/// </summary>
		/// <returns>Localized text.</returns>
		/// <param name="text">Text to localize</param>
		public string Localize(string text)
		{
			if (_localize != null)
				return _localize(text);

			return text;
		}

		public void SetEditedNote(NoteController nc, Action delete, bool showIfNotVisible = false)
		{
			if(SetEditedNoteAction != null)
            {
				SetEditedNoteAction(nc, delete, showIfNotVisible);
			}
		}

		public static void LocalizeAllTextFields(GameObject root)
		{
			Text[] allText = root.GetComponentsInChildren<Text>(true);
			Dropdown[] allDropDowns = root.GetComponentsInChildren<Dropdown>(true);
			foreach (Text txt in allText)
			{
				// Literal backslash-n sequences become real line breaks, for Text only; dropdown
				// options get no such replacement.
				txt.text = Instance.Localize(txt.text).Replace("\\n", "\n");
			}
			foreach (Dropdown drpd in allDropDowns)
			{
				foreach (Dropdown.OptionData optionData in drpd.options)
				{
					optionData.text = Instance.Localize(optionData.text);
				}
			}
			// Forces a canvas update so layout reflects the new text right away.
			Canvas.ForceUpdateCanvases();
		}

		public static void ForceInsideScreen(Transform tr)
		{
			RectTransform rt = tr.GetComponent<RectTransform>();
			// Corners are taken in main-canvas local space and compared against half the real
			// screen size, centred on the origin.
			Vector2 posMin = Instance.MainCanvas.transform.InverseTransformPoint(tr.TransformPoint(rt.rect.min));
			Vector2 posMax = Instance.MainCanvas.transform.InverseTransformPoint(tr.TransformPoint(rt.rect.max));
			Vector2 halfScreenSize = new Vector2(RealScreenWidth, RealScreenHeight) * .5f;

			// Example on 1920x1080: posMax.x 1000 shifts by -40. posMax.y 520 exceeds 500, the top
			// limit, so it shifts by 540 - 520 - 40 = -20.
			tr.Translate(new Vector3(
				posMin.x < -halfScreenSize.x ? -halfScreenSize.x - posMin.x : posMax.x > halfScreenSize.x ? halfScreenSize.x - posMax.x : 0,
				// There is a 40 offset on top, we are forced to take that into account to prevent the popup from overlapping with the TopMenu
				posMin.y < -halfScreenSize.y ? -halfScreenSize.y - posMin.y : posMax.y > (halfScreenSize.y - 40) ? halfScreenSize.y - posMax.y - 40 : 0,
				0), Space.World);
		}

		public static Vector3 GetScreenPosition(Vector3 worldPosition)
		{
			return CameraController.Main.Camera.WorldToScreenPoint(worldPosition);
		}

		public static bool IsPointOnScreen(Vector3 worldPosition)
		{
			// Screen edges count as on screen.
			var screenPos = GetScreenPosition(worldPosition);
			//Depth should be taken into account to avoid display of sprites behind the camera.
			return screenPos.z > 0 && screenPos.x >= 0 && screenPos.x <= RealScreenWidth &&
					screenPos.y >= 0 && screenPos.y <= RealScreenHeight;
		}

		/// <summary>
		/// Set the position of a GUITexture or GUIText object on the same position as the given worldPosition
		/// </summary>
		/// <param name="sprite">GUITexture or GUIText object</param>
		/// <param name="worldPosition">World Position</param>
		public static void PositionSpriteOnScreen(Transform sprite, Vector3 worldPosition)
		{
			var screenPos = GetScreenPosition(worldPosition);
			// Example on 1920x1080: screen point (960,540) becomes local (0,0). z keeps the camera
			// depth.
			sprite.localPosition = screenPos - new Vector3(RealScreenWidth, RealScreenHeight, 0) * .5f;
		}

		/// <summary>
		/// Event that fire when screen size is updated
		/// </summary>
		public static event Action<Vector2> OnSetScreenSize;

		public static void SetScreenSize(int width, int height)
		{
			// Listeners run before RealScreenWidth and RealScreenHeight update, so they must use
			// the argument, not those properties.
			if (OnSetScreenSize != null)
				OnSetScreenSize(new Vector2(width, height));
			RealScreenWidth = width;
			RealScreenHeight = height;
		}

		/// <summary>
		/// Occurs when the field of view changes.
		/// </summary>
		public static event Action OnFovChanged;

		public static void FireFovChanged()
		{
			if (OnFovChanged != null)
				OnFovChanged();
		}
	}

	/// <summary>
	/// Fallback tooltip controller: every setter discards its value, and the scene tooltip flag
	/// always reads true.
	/// </summary>
	public class DefaultTooltipController : ITooltipController
	{
		public string UITooltip
		{
			set { }
		}

		public string IntermediateTooltip
		{
			set { }
		}

		public string SceneObjectTooltip
		{
			set { }
		}

		public bool EnableScenePickedItemInfoTooltip
		{
			get { return true; }
			set { }
		}
	}

	public struct Margins : System.IComparable
	{
		public float left;
		public float right;
		public float top;
		public float bottom;

		/// <summary>
		/// Returns 0 only when all four margins are equal, otherwise 1; it gives equality, not an
		/// order. Unboxing throws for null or any other type.
		/// </summary>
		public int CompareTo(object m)
		{
			Margins m1 = (Margins)m;
			if (this.left == m1.left && this.right == m1.right && this.top == m1.top && this.bottom == m1.bottom)
				return 0;
			else
				return 1;
		}
	}

	public struct SceneInfo : System.IComparable
	{
		public string name;
		public string campaign;
		public string startDate;
		public string endDate;

		/// <summary>
		/// Never reports equality; always 1.
		/// </summary>
		public int CompareTo(object m)
		{
			return 1;
		}
	}

	public struct ApplicationRights
	{
		public AccessMode accessMode;
		public CompositeMode compositeMode;
		public EditContext editContext;
		public ApiVersion apiVersion;

		/// <summary>
		/// Each flag picks one of two values of the matching enum.
		/// </summary>
		public ApplicationRights(bool readWriteAccess, bool guidelineContext, bool compositeWriteEnabled, bool isV5)
		{
			accessMode = readWriteAccess ? AccessMode.READ_AND_WRITE : AccessMode.READ_ONLY;
			editContext = guidelineContext ? EditContext.Guideline : EditContext.Composite;
			compositeMode = compositeWriteEnabled ? CompositeMode.COMPOSITE_WRITE_ENABLED : CompositeMode.COMPOSITE_WRITE_DISABLED;
			apiVersion = isV5 ? ApiVersion.V5 : ApiVersion.V4;
		}

		/// <summary>
		/// Always returns 1.
		/// </summary>
		public int CompareTo(object m)
		{
			return 1;
		}
	}
}
