/*
 * Makes a UI window draggable and resizable. A drag near the top moves it. A drag near the other
 * edges resizes it within the minimum and maximum sizes while the opposite edge stays put, and
 * ending the drag pushes it back inside the screen. Clicking brings it to the front and Escape
 * closes it. Close either destroys the object or hides it and raises the close callbacks;
 * OnDestroy raises them too and then unsubscribes everything. BindToToggle links the window to a
 * named toggle, so each one switches the other off.
 */
using System.Collections.Generic;
using LORREDOR.UI.Interface;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace LORREDOR.UI
{
    public class LORREDORWindow : UIBehaviour, IBeginDragHandler, IDragHandler, IPointerDownHandler, IEndDragHandler
    {
        /// <summary>
        /// Zenject factory that creates a window from a given object.
        /// </summary>
        public class Factory : PlaceholderFactory<Object, LORREDORWindow>
        {
        }

        /// <summary>
        /// A zero component of maximumSize means no upper limit on that axis; OnDrag then clamps at
        /// 100000.
        /// </summary>
        public Vector2 minimumSize;
        public Vector2 maximumSize;


        private RectTransform _rect;

        private enum HorizontalDragDirection
        {
            None,
            Left,
            Right
        }

        private enum VerticalDragDirection
        {
            None,
            Top,
            Bottom
        }

        private HorizontalDragDirection _currentHorizontalDrag;
        private VerticalDragDirection _currentVerticalDrag;

        private Vector3 _initialPosition;
        private Vector2 _initialSize;

        /// <summary>
        /// Width in pixels of the edge band where a drag resizes. topBorderPixelDrag is the band
        /// below the top edge where a drag moves the window.
        /// </summary>
        public int borderPixelDragResize = 4;
        public int topBorderPixelDrag = 20;
        private bool _dragMoveWindow;

        public Vector3 InitialPosition
        {
            get { return _initialPosition; }
            set { _initialPosition = value; }
        }

        private ToggleName _toggle;

        public ToggleName Toggle
        {
            get { return _toggle; }
            set { _toggle = value; }
        }

        public bool destroyOnClose;


        private event System.Action OnClose;
        private event System.Action OnValidateContent;
        /// <summary>
        /// These lists keep each added callback so OnDestroy can remove them one by one from the
        /// events.
        /// </summary>
        private List<System.Action> _onCloseCallbacks = new List<System.Action>();
        private List<System.Action> _onValidateCallbacks = new List<System.Action>();

        protected override void Awake()
        {
            base.Awake();
            _rect = GetComponent<RectTransform>();
        }

        protected override void Start()
        {
            base.Start();
            UIMainController.LocalizeAllTextFields(gameObject);

            UIMainController.ForceInsideScreen(transform);
        }

        private void Update()
        {
            // Each active window checks Escape on its own, so one key press closes every active
            // window.
            if (UnityEngine.Input.GetKeyUp(KeyCode.Escape))
            {
                Close();
            }
        }

        public void OnPointerDown(PointerEventData data)
        {
            // Being the last sibling draws this window above the other windows in the same parent.
            transform.SetAsLastSibling();
        }

        public void OnBeginDrag(PointerEventData data)
        {
            // The edge tests treat transform.position as the top-left corner: diff.x is the
            // distance from the left edge and -diff.y the distance down from the top.
            Vector2 diff = data.pointerPressRaycast.screenPosition - (Vector2) transform.position;
            _dragMoveWindow = false;
            // Example: with topBorderPixelDrag at 20, a press 15 pixels below the top (diff.y =
            // -15) moves the window instead of resizing it.
            if (-diff.y <= topBorderPixelDrag)
            {
                // click to the top of main window
                _dragMoveWindow = true;
            }

            if (!_dragMoveWindow)
            {
                _currentHorizontalDrag = HorizontalDragDirection.None;
                // An axis can be resized only when it has no maximum or its maximum is above its
                // minimum.
                if (maximumSize.x == 0 || maximumSize.x - minimumSize.x > 0)
                {
                    if (diff.x <= borderPixelDragResize)
                    {
                        _currentHorizontalDrag = HorizontalDragDirection.Left;
                    }

                    // Right is tested after left, so it wins when the window is narrower than two
                    // bands. Bottom wins over top the same way.
                    if (_rect.sizeDelta.x - diff.x <= borderPixelDragResize)
                    {
                        _currentHorizontalDrag = HorizontalDragDirection.Right;
                    }
                }
                
                _currentVerticalDrag = VerticalDragDirection.None;
                if (maximumSize.y == 0 || maximumSize.y - minimumSize.y > 0)
                {
                    if (-diff.y <= borderPixelDragResize)
                    {
                        _currentVerticalDrag = VerticalDragDirection.Top;
                    }

                    // diff.y is negative inside the window, so sizeDelta.y + diff.y is the
                    // distance from the bottom edge.
                    if (_rect.sizeDelta.y + diff.y <= borderPixelDragResize)
                    {
                        _currentVerticalDrag = VerticalDragDirection.Bottom;
                    }
                }
            }

            // The start position and size are stored so each OnDrag works from the start of the
            // drag, not from the previous frame.
            InitialPosition = transform.position;
            _initialSize = _rect.sizeDelta;
        }

        public void OnDrag(PointerEventData data)
        {
            // Total pointer movement since the press, not since the last event.
            Vector2 diff = data.position - data.pressPosition;

            if (_dragMoveWindow)
            {
                transform.position = InitialPosition + (Vector3) diff;
            }
            else
            {
                if (_currentHorizontalDrag == HorizontalDragDirection.None &&
                    _currentVerticalDrag == VerticalDragDirection.None)
                    return;

                switch (_currentHorizontalDrag)
                {
                    case HorizontalDragDirection.None:
                        diff.x = 0;
                        break;
                    case HorizontalDragDirection.Left:
                        // Moving the left edge leftward (negative x) must widen the window, so the
                        // sign is flipped.
                        diff.x *= -1;
                        break;
                }

                switch (_currentVerticalDrag)
                {
                    case VerticalDragDirection.None:
                        diff.y = 0;
                        break;
                    case VerticalDragDirection.Bottom:
                        // Moving the bottom edge downward (negative y) must make the window
                        // taller, so the sign is flipped.
                        diff.y *= -1;
                        break;
                }

                // Example: initial width 300, minimum 200, no maximum; dragging the right edge 150
                // to the left gives 150, which clamps to 200.
                _rect.sizeDelta = new Vector2(
                    Mathf.Clamp(_initialSize.x + diff.x, minimumSize.x, maximumSize.x > 0 ? maximumSize.x : 100000),
                    Mathf.Clamp(_initialSize.y + diff.y, minimumSize.y, maximumSize.y > 0 ? maximumSize.y : 100000));

                // The clamped change is used instead of diff, so the opposite edge stays fixed
                // when a limit is hit. Example: the left edge grows by 50, so the window shifts 50
                // left and its right edge stays where it was.
                Vector2 actualDiff = _rect.sizeDelta - _initialSize;
                transform.position = InitialPosition + new Vector3(
                    _currentHorizontalDrag == HorizontalDragDirection.Left ? -actualDiff.x : 0,
                    _currentVerticalDrag == VerticalDragDirection.Top ? actualDiff.y : 0);
            }
        }

        public void OnEndDrag(PointerEventData data)
        {
            UIMainController.ForceInsideScreen(transform);
        }

        void OnToggleChanged(ToggleName toggle, bool state)
        {
            // Closes only when the toggle this window is bound to is switched off.
            if (toggle == Toggle && !state)
            {
                Close();
            }
        }

        public void BindToToggle(ToggleName toggle)
        {
            Toggle = toggle;
            // A window bound to a toggle is destroyed on close, not hidden.
            destroyOnClose = true;
            UIMainController.Instance.OnToggleChanged += OnToggleChanged;
            // Runs as a close callback, so the toggle is reset whenever the window goes away.
            AddOnCloseCallback(UnTriggerToggle);
        }

        void UnTriggerToggle()
        {
            UIMainController.Instance.OnToggleChanged -= OnToggleChanged;
            // The handler is removed first, so any toggle-changed event raised by this call no
            // longer reaches OnToggleChanged.
            UIMainController.Instance.TriggerToggle(Toggle, false);
        }

        public void AddOnCloseCallback(System.Action callback)
        {
            OnClose += callback;
            _onCloseCallbacks.Add(callback);
        }

        public void AddOnValidateCallback(System.Action callback)
        {
            OnValidateContent += callback;
            _onValidateCallbacks.Add(callback);
        }

        public void Close()
        {
            // When the window is destroyed, the close callbacks run from OnDestroy instead of from
            // here.
            if (destroyOnClose)
            {
                Destroy(gameObject);
            }
            else
            {
                gameObject.SetActive(false);
                if (OnClose != null)
                {
                    OnClose();
                }
            }
        }

        public void ValidateContent()
        {
            if (OnValidateContent != null)
            {
                OnValidateContent();
            }

            // Validation callbacks run before the window closes.
            Close();
        }

        protected override void OnDestroy()
        {
            // Close callbacks also run when the object is destroyed by any means other than Close.
            if (OnClose != null)
            {
                OnClose();
            }

            foreach (var callback in _onCloseCallbacks)
            {
                OnClose -= callback;
            }

            OnClose = null;

            foreach (var callback in _onValidateCallbacks)
            {
                OnValidateContent -= callback;
            }

            OnValidateContent = null;

            base.OnDestroy();
        }
    }
}
