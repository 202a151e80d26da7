/*
 * Follows the event system's selected object each frame and changes the input mode while an
 * InputField is selected. Selecting one pushes the current mode and sets "textEdit", and leaving
 * it pops the mode. The property setter acts only on a real change of the flag.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace LORREDOR.UI
{
    public class LORREDORTextFieldFocus : MonoBehaviour
    {
        [SerializeField] private GameObject _selected;
        [SerializeField] private bool _selectionIsInputField;
        
        protected bool SelectionIsInputField
        {
            get
            {
                return _selectionIsInputField;
            }
            set
            {
                // Setting the same value again does nothing, so repeated frames on one field push
                // the mode only once.
                if (_selectionIsInputField != value)
                {
                    _selectionIsInputField = value;
                    
                    if(_selectionIsInputField)
                    {
                        // If no input controller exists, the flag still changes but the mode is
                        // left alone.
                        if (InputController.Exists() && InputController.Main != null)
                        {
                            InputController.Main.PushActiveInputMode();
                            InputController.Main.SetActiveInputMode("textEdit");
                        }
                    }
                    else
                    {
                        if (InputController.Exists() && InputController.Main != null)
                        {
                            InputController.Main.PopActiveInputMode();
                        }
                    }
                }
            }
        }

        [SerializeField] private GameObject go;
        
        private void Update()
        {
            if (EventSystem.current == null)
            {
                // Without an event system nothing can be selected, so any text-edit mode is ended.
                SelectionIsInputField = false;
                return;
            }
            go = EventSystem.current.currentSelectedGameObject;

            // The flag is recomputed only when the selection changes, not on every frame.
            if (go != _selected)
            {
                _selected = go;
                SelectionIsInputField = go != null && go.GetComponent<InputField>() != null;
            }
            
            if (_selected == null)
            {
                if (SelectionIsInputField)
                {
                    SelectionIsInputField = false;
                }
            }
        }
    }
}
