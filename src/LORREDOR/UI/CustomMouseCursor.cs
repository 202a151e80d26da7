/*
 * Keeps a table of named cursor textures and shows one of two selected cursors each frame: the UI
 * cursor when any pointer is over UI, otherwise the main cursor. Awake registers the component
 * with the UI controller, indexes the configured cursors by name, and makes the default cursor the
 * starting choice for both. SetCursor and SetUICursor only change which config is selected. Update
 * applies the choice through the Current setter, which calls Cursor.SetCursor only when the choice
 * changes. Mouse positions are reported with a custom pixel offset applied.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LORREDOR.UI.Interface;

namespace LORREDOR.UI
{
    using System;

    public class CustomMouseCursor : MonoBehaviour, IMouseCursor
    {
        [Serializable]
        public class CursorConfig
        {
            public string name;
            public Texture2D texture;
            /// <summary>
            /// Pixel inside the texture that marks the click point, measured from the top left;
            /// defaults to (5, 5).
            /// </summary>
            public Vector2 hotSpot = new Vector2(5, 5);

            public CursorConfig(string name, Texture2D texture, Vector2 hotSpot)
            {
                this.name = name;
                this.texture = texture;
                this.hotSpot = hotSpot;
            }
        }

        [SerializeField]
        private CursorConfig[] m_cursors = new CursorConfig[0];

        public string defaultCursorName = "select";

        private Vector3 m_lastMousePosition = Vector3.zero;
        private Vector3 m_cursorCustomPixelOffset = Vector3.zero;
        CursorConfig m_cursor;
        CursorConfig m_ui_cursor;
        CursorConfig m_cursor_default;
        CursorConfig m_current;

        Dictionary<string, CursorConfig> m_cursorsByName = new Dictionary<string, CursorConfig>();

        /// <summary>
        /// Every position this class reports includes the custom pixel offset.
        /// </summary>
        public Vector3 MousePosition { get { return UnityEngine.Input.mousePosition + m_cursorCustomPixelOffset; } }

        /// <summary>
        /// Difference from the position recorded at the start of this component's latest Update.
        /// </summary>
        public Vector3 MouseDeltaPosition { get { return MousePosition - m_lastMousePosition; } }

        public Vector3 MouseUIPosition
        {
            // Moves the origin to the screen centre: on a 1920x1080 screen, a mouse at (960, 540)
            // with no offset gives (0, 0).
            get { return this.MousePosition - new Vector3(Screen.width, Screen.height, 0) / 2; }
        }

        public Vector3 CursorPixelOffset
        {
            get { return m_cursorCustomPixelOffset; }
            set
            {
                m_cursorCustomPixelOffset = value;
                // The offset is kept in the screen plane, so z is forced to 0.
                m_cursorCustomPixelOffset.z = 0;
            }
        }

        public bool IsVisible
        {
            get { return Cursor.visible; }
            set { Cursor.visible = value; }
        }

        public CursorConfig MainCursor
        {
            get {
                return m_cursor;
            }
        }

        public CursorConfig Current
        {
            set
            {
                // Skipping unchanged values avoids calling Cursor.SetCursor every frame.
                if (this.m_current != value)
                {
                    this.m_current = value;
                    if (this.m_current != null)
                    {
                        Cursor.SetCursor(this.m_current.texture, this.m_current.hotSpot, CursorMode.Auto);
                    }
                    else
                    {
                        // A null choice shows the default cursor texture.
                        Cursor.SetCursor(m_cursor_default.texture, m_cursor_default.hotSpot, CursorMode.Auto);
                    }
                }
            }
        }

        public bool UseOSMouse { get; set; }

        private void Awake()
        {
            LORREDOR.UI.Interface.UIMainController.Instance.RegisterMouseCursor(this);
            for (int i = 0; i < this.m_cursors.Length; ++i)
            {
                CursorConfig cc = this.m_cursors[i];
                // A later entry with the same name replaces an earlier one.
                this.m_cursorsByName[cc.name] = cc;
            }
            // If the default name is missing, the default stays null and both cursors start as
            // null.
            if (!this.m_cursorsByName.TryGetValue(defaultCursorName, out this.m_cursor_default))
            {
                Debug.LogError("Can't find default cursor: " + this.defaultCursorName);
                this.m_cursor_default = null;
            }
            this.m_cursor = this.m_cursor_default;
            this.m_ui_cursor = this.m_cursor_default;

        }

        private void Update()
        {
            // Stored each frame so that later reads of MouseDeltaPosition measure movement since
            // this Update.
            this.m_lastMousePosition = this.MousePosition;
            this.Current = (UIMainController.Instance.DidAnyPointerHitUI ? this.m_ui_cursor : this.m_cursor);
        }

        public void SetCursor(string cursorName)
        {
            if (string.IsNullOrEmpty(cursorName))
            {
                // With UseOSMouse, an empty name selects a config with no texture, which makes
                // Unity show the system cursor; otherwise the default is used.
                this.m_cursor = this.UseOSMouse ? new CursorConfig("", null, Vector2.zero) : this.m_cursor_default;
            }
            else
            if (!this.m_cursorsByName.TryGetValue(cursorName, out this.m_cursor))
            {
                // TryGetValue has already set m_cursor to null here, so it is replaced by the
                // default.
                Debug.LogError("Undefined cursor name: " + cursorName);
                this.m_cursor = this.m_cursor_default;
            }
        }

        public void SetUICursor(string cursorName)
        {
            if (string.IsNullOrEmpty(cursorName))
            {
                // An empty name returns the UI cursor to the default; the OS cursor option is not
                // applied here.
                this.m_ui_cursor = this.m_cursor_default;
            }
            else
            if (!this.m_cursorsByName.TryGetValue(cursorName, out this.m_ui_cursor))
            {
                Debug.LogError("Undefined cursor name: " + cursorName);
                this.m_ui_cursor = this.m_cursor_default;
            }
        }

       
    }
}
