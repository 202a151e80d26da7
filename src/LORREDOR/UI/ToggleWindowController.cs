/*
 * Creates windows and the note editor panel on demand under the main canvas. Zenject injects the
 * two factories through Init before Start runs. Start subscribes to toggle changes, so turning a
 * toggle on creates every window bound to it. Start also installs the edited-note action, which
 * creates the note editor when asked and forwards notes to it.
 */
using System;
using System.Collections.Generic;
using LORREDOR.Displayer.Note;
using LORREDOR.UI.Interface;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace LORREDOR.UI
{

    public class ToggleWindowController : MonoBehaviour
    {
        public PanelNoteController noteEditor;
        /// <summary>
        /// noteEditor is the template handed to the factory, and _noteEditor holds the panel
        /// created from it.
        /// </summary>
        PanelNoteController _noteEditor;

        [Serializable]
        public class WindowToggleBinder {
            public ToggleName toggle;
            public LORREDORWindow window;
        }

        public List<WindowToggleBinder> list;

        private PanelNoteController.Factory _panelNoteControllerFactory;
        private LORREDORWindow.Factory _windowsFactory;

        [Inject, UsedImplicitly]
        void Init(PanelNoteController.Factory panelNoteControllerFactory, LORREDORWindow.Factory windowsFactory)
        {
            _panelNoteControllerFactory = panelNoteControllerFactory;
            _windowsFactory = windowsFactory;
        }

        void Start()
        {
            UIMainController.Instance.OnToggleChanged += (toggle, on) =>
            {
                if (on) {
                    foreach (WindowToggleBinder b in list) {
                        // Every binder with this toggle yields a window, so duplicate entries
                        // create several windows; turning a toggle off creates nothing here.
                        if (b.toggle == toggle) {
                            LORREDORWindow w = _windowsFactory.Create(b.window);
                            // worldPositionStays false keeps the window's local layout values
                            // relative to the canvas.
                            w.transform.SetParent(UIMainController.Instance.MainCanvas.transform, false);
                            w.BindToToggle(b.toggle);
                        }
                    }
                }
            };

            // set call for editedNoteAction
            UIMainController.Instance.SetEditedNoteAction = (noteController, delete, showIfNotVisible) =>
            {
                // The panel is created only when the caller asks for it to be shown. Unity's null
                // check also treats a destroyed panel as missing, so it is created again.
                if (showIfNotVisible && _noteEditor == null)
                {
                    _noteEditor = _panelNoteControllerFactory.Create(noteEditor);
                    _noteEditor.transform.SetParent(UIMainController.Instance.MainCanvas.transform, false);
                }

                // Without showIfNotVisible and with no panel, the note is not forwarded.
                if (_noteEditor != null)
                {
                    _noteEditor.EditNote(noteController, delete);
                }
            };
        }
    }

}
