/*
 * Answers per-frame queries about whether input events fire, reading Unity's Input class directly.
 * Start indexes m_listenedEvents by name; InputController.ApplyConfig fills that array beforehand,
 * and lookups by name work only after Start has run. Every query returns false while the mode is
 * disabled. The InputEvent overload dispatches on event type: keyboard events check either a
 * single key or a key combo, mouse events may first require held keys and then check the button,
 * and any other event matches a substring of the text typed this frame.
 */
using System;
using System.Collections.Generic;
using LORREDOR.Input;
using LORREDOR.UI.Interface;
using UnityEngine;

/**
 * An input mode is a class that contains a list of listened input events.
 * Listened input events are mouse clicks/ button downs/ button ups/ mouse scroll, 
 * keyboard button downs/ button ups (key combos in XML) and keyboard textual outputs.
 */
[AddComponentMenu("LORREDOR/Input/Input mode")]
public class InputMode : MonoBehaviour
{
	/**
	 * The input mode name. Used to find if a given input event exists from the name.
	 * See GetInputEvent().
	 */
    public string m_name = string.Empty;

	/**
	 * Input events available in this input mode.
	 */
	public InputEvent[] m_listenedEvents;
	
	/// <summary>
	/// Set through IsEnabled by InputController, and checked first by every GetInputEvent overload.
	/// </summary>
	private bool m_isEnabled = false;
    private Dictionary<string, InputEvent> m_listenedEventsSortedByName;

    private void Start()
    {
        // Filled in Start rather than Awake because ApplyConfig assigns m_listenedEvents after
        // AddComponent returns, which is after Awake has already run. Add throws if two events
        // share a name.
        m_listenedEventsSortedByName = new Dictionary<string, InputEvent>();
        for (int j = 0; j < m_listenedEvents.Length; ++j)
        {
            InputEvent inputEvent = m_listenedEvents[j];
            m_listenedEventsSortedByName.Add(inputEvent.name, inputEvent);
        }
    }

    /**
     * This function will look for an input event with the given name. 
	 * If found, it will let you know if the condition set in the xml config file is satisfied.
	 */
    public bool GetInputEvent(string inputEventName)
    {
        if (!m_isEnabled)
        {
            return false;
        }

        InputEvent inputEvent;
        // An unknown event name returns false without logging.
        return m_listenedEventsSortedByName.TryGetValue(inputEventName, out inputEvent) && GetInputEvent(inputEvent);
    }

    /**
     * To know if a mouse button event has been triggered.
     * It won't work if it's not a  mouse button event.
     */
    public bool GetInputEvent(InputEventType inputEventType, MouseButton mouseButton)
    {
        // This shorter form never reports the event while the pointer is over UI.
        return GetInputEvent(inputEventType, mouseButton, false);
    }

    public bool GetInputEvent(InputEventType inputEventType, MouseButton mouseButton, bool enableOverUI)
    {
        if (!m_isEnabled)
        {
            return false;
        }

		// A UI hit blocks the mouse query unless enableOverUI is true.
		if (!enableOverUI && UIMainController.Instance.DidAnyPointerHitUI)
		{
			return false;
		}
		
        if (InputEvent.IsMouseEventType(inputEventType))
        {
            switch(inputEventType)
            {
                case InputEventType.MouseButtonDown:
                    if (Input.GetMouseButtonDown((int)mouseButton))
                        return true;
                    break;
                case InputEventType.MouseButtonUp:
                    if (Input.GetMouseButtonUp((int)mouseButton))
                        return true;
                    break;
                case InputEventType.MouseButtonPressed:
                    if (Input.GetMouseButton((int)mouseButton))
                        return true;
                    break;
                case InputEventType.MouseScroll:
                    // The scroll case checks the "Mouse ScrollWheel" input name and ignores
                    // mouseButton.
                    if (Input.GetButton("Mouse ScrollWheel"))
                        return true;
                    break;
            }

            return false;
        }

        Logger.LogError("event type is not a mouse event type!\n");
        return false;
    }

    /// <summary>
    /// True while any of the eight left or right Alt, Control, Command or Shift keys is held.
    /// </summary>
    private bool IsAnyModifierPressed ()
	{
		return  Input.GetKey(KeyCode.RightAlt) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.RightCommand) || Input.GetKey(KeyCode.RightShift) ||
				Input.GetKey (KeyCode.LeftAlt) || Input.GetKey (KeyCode.LeftControl) || Input.GetKey (KeyCode.LeftCommand) || Input.GetKey (KeyCode.LeftShift);
	}

	private bool IsModifierKey (KeyCode keyCode)
	{
		return (keyCode == KeyCode.RightAlt) || (keyCode == KeyCode.RightControl) || (keyCode == KeyCode.RightCommand) || (keyCode == KeyCode.RightShift) ||
			   (keyCode == KeyCode.LeftAlt)  || (keyCode == KeyCode.LeftControl)  || (keyCode == KeyCode.LeftCommand)  || (keyCode == KeyCode.LeftShift);
	}

    /**
     * To know if a keyboard button event has been triggered.
     * It won't work if it's not a keyboard button event.
     */
    public bool GetInputEvent(InputEventType inputEventType, KeyCode keyCode)
    {
        // A non-modifier key is treated as not fired while any modifier is held, so a plain G
        // binding stays silent during Ctrl+G. Queries for modifier keys themselves are not
        // blocked.
        if (!m_isEnabled || (!IsModifierKey (keyCode) && IsAnyModifierPressed ()))
        {
            return false;
        }

        if (InputEvent.IsKeyboardEventType(inputEventType))
        {
            switch (inputEventType)
            {
                case InputEventType.KeyDown:
                    if (Input.GetKeyDown(keyCode))
                        return true;
                    break;
                case InputEventType.KeyUp:
                    if (Input.GetKeyUp(keyCode))
                        return true;
                    break;
                case InputEventType.KeyPressed:
                    if (Input.GetKey(keyCode))
                        return true;
                    break;
            }

            return false;
        }

        Logger.LogError("event type is not a keyboard event type!\n");
        return false;
    }

    public bool GetInputEvent(InputEvent inputEvent)
    {
        // Events flagged requireRWAccess need read-write access from GuidelineManager, and events
        // not active in composite mode are ignored while the edit context is Composite.
        if (!m_isEnabled || (inputEvent.requireRWAccess &&
            !GuidelineManager.GetInstance().ReadAndWriteAccess))
        {
            return false;
        }

        if (!inputEvent.activeInCompositeMode && UIMainController.Instance
            .applicationRights.Value.editContext == EditContext.Composite)
        {
            return false;
        }

        if (InputEvent.IsKeyboardEventType(inputEvent.eventType))
        {
            // A key other than None means ApplyConfig collapsed the chain to one key. That case
            // goes through the modifier-blocking keyboard overload.
            if (inputEvent.key != KeyCode.None)
            {
                return GetInputEvent(inputEvent.eventType, inputEvent.key);
            }
            else
            {
                // Chains made of several combos are logged and end in the final return false.
                if (inputEvent.keyComboChain.keyCombos.Length > 1)
                {
                    Logger.LogError("Key combo chain not implemented yet!\n");
                }
                else
                {
                    KeyCombo keyCombo = inputEvent.keyComboChain.keyCombos[0];
                    // Every key except the last must be held, and the last must go down this
                    // frame. For example, with LeftControl, LeftShift and S, the event fires on
                    // the frame S is pressed while both modifiers are held. A combo with no keys
                    // returns false.
                    for (int i = 0; i < keyCombo.keys.Length; ++i)
                    {
                        KeyCode key = keyCombo.keys[i];
                        if (i < keyCombo.keys.Length - 1)
                        {
                            if (!Input.GetKey(key))
                                return false;
                        }
                        else
                        {
                            if (Input.GetKeyDown(key))
                                return true;
                            else
                                return false;
                        }
                    }
                }
            }
        }
        else if (InputEvent.IsMouseEventType (inputEvent.eventType))
        {
            if (!inputEvent.enableOverUI && UIMainController.Instance.DidAnyPointerHitUI)
            {
                return false;
            }

            // For mouse events every key of the single combo must simply be held, including the
            // last one, unlike the keyboard combo path.
            if ((inputEvent.keyComboChain != null) && (inputEvent.keyComboChain.keyCombos != null))
            {
                if (inputEvent.keyComboChain.keyCombos.Length > 1)
                {
                    Logger.LogError("Key combo chain not implemented yet!\n");
                }
                else
                {
                    KeyCombo keyCombo = inputEvent.keyComboChain.keyCombos[0];
                    for (int i = 0; i < keyCombo.keys.Length; ++i)
                    {
                        KeyCode key = keyCombo.keys[i];
                        if (!Input.GetKey(key))
                            return false;
                    }
                }
            }
            else if (inputEvent.key != KeyCode.None)
            {
                if (!Input.GetKey(inputEvent.key))
                    return false;
            }

            // The event's own enableOverUI is passed on, so the UI check in the mouse overload
            // agrees with the one above.
            return GetInputEvent(inputEvent.eventType, inputEvent.mouseButton, inputEvent.enableOverUI);
        }
        else if (!string.IsNullOrEmpty(inputEvent.keyString))
        {
            if (!string.IsNullOrEmpty(Input.inputString) && Input.inputString.Contains(inputEvent.keyString))
            {
                return true;
            }
        }

        return false;
    }

    public bool IsEnabled
    {
        get
        {
            return m_isEnabled;
        }

        set
        {
            m_isEnabled = value;
        }
    }
}
