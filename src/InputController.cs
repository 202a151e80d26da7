/*
 * Builds InputMode components from an XML input configuration and tracks which one is active,
 * switching between them with a one-frame delay. Awake registers the instance in a static table
 * keyed by name and calls Configure, which loads the "Config/InputConfig" text resource,
 * deserializes it and passes it to ApplyConfig. ApplyConfig adds one InputMode component per
 * configured mode to this same GameObject and enables only the first. SetActiveInputMode disables
 * the current mode at once, and Update enables the new one on the following frame, so no mode
 * reports events for the rest of the frame in which the switch happens. PushActiveInputMode and
 * PopActiveInputMode keep a stack of mode names so that a mode can be restored later.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using LORREDOR.Input;
using LORREDOR.UI.Interface;
using System.Xml.Serialization;
using UnityEngine;

/**
 * This class manages all the inputs.
 * 
 * Input modes are read from the input configuration xml file.
 * A newly activated input mode is enabled on the next frame.
 * 
 * Input controllers are registered by name.
 * The instance is called "main" by default.
 */ 
[AddComponentMenu("LORREDOR/Input/Input controller")]
public class InputController : MonoBehaviour
{
    /// <summary>
    /// Key under which Awake registers this controller. Main and Exists always look up "main", so
    /// only a controller with that name can be reached through them.
    /// </summary>
    public string m_name = "main";
    /// <summary>
    /// Read only by SaveConfig, which writes to the Config/Input folder under the parent of the
    /// data folder. Configure loads a fixed resource path and ignores this field.
    /// </summary>
    public string m_xmlConfigName = "InputConfig.xml";

	/// <summary>
	/// Kept equal to m_activeInputMode.m_name. PushActiveInputMode saves this value. It stays empty
	/// until ApplyConfig activates the first mode.
	/// </summary>
	private string m_activeInputModeName = string.Empty;
    private Dictionary<string, InputMode> m_inputModes;
	private InputMode m_activeInputMode;
    /// <summary>
    /// SetActiveInputMode sets this flag and m_enableInputModeFrame together, and Update clears the
    /// flag once the stored frame number is reached.
    /// </summary>
    private bool m_enableInputModeOnNextFrame = false;
    private int m_enableInputModeFrame = 0;

    private Stack<string> m_inputModesStack;

    /// <summary>
    /// Static, so every controller instance shares it. A later Awake with the same m_name replaces
    /// the earlier entry.
    /// </summary>
    private static Dictionary<string, InputController> m_inputControllers = new Dictionary<string, InputController>();
    public static InputController Main { get { return GetInputController("main"); } }

    /// <summary>
    /// Lets callers test for the "main" controller before using Main, which logs an error and
    /// returns null when it is missing.
    /// </summary>
    public static bool Exists()
    {
        return m_inputControllers.ContainsKey("main");
    }

    public string GetActiveInputModeName()
    {
        return m_activeInputModeName;

    }

	/**
	 * Retrives the input controller given it's name.
	 */ 
    public static InputController GetInputController(string inputControllerName)
    {
        InputController inputController = null;
        // On a miss, TryGetValue leaves the variable null, so the caller receives null after the
        // error is logged.
        if (!m_inputControllers.TryGetValue(inputControllerName, out inputController))
        {
            Logger.LogError("Unable to find input controller : " + inputControllerName + "\n");
        }

        return inputController;
    }

    private void Awake()
    {
        m_inputModesStack = new Stack<string>();
        // Registration happens before Configure, so the controller can be looked up by name even
        // if configuration fails.
        m_inputControllers[m_name] = this;
        Configure();
    }

    private void OnDestroy()
    {
        InputController registered;
        // Removes the entry only when it still points at this instance, so destroying a controller
        // whose name was later taken by another one does not unregister the replacement.
        if (m_inputControllers.TryGetValue(m_name, out registered) && registered == this)
        {
            m_inputControllers.Remove(m_name);
        }
    }

	/**
	 * Configures the input controller with input modes read from the input configuration xml file.
	 */
    public void Configure()
    {
        TextAsset textRessource = (TextAsset)Resources.Load("Config/InputConfig");
        if (textRessource == null)
        {
            Logger.LogError("Cannot load InputConfig from resources!");
        }
        StringReader stringReader = new StringReader(textRessource.text);

        XmlSerializer xmlSerializer = new XmlSerializer(typeof(InputConfig));
        // Deserialization errors and errors inside ApplyConfig are caught together. The whole raw
        // text is logged so that the faulty XML can be inspected.
        try
        {
            InputConfig inputConfig = xmlSerializer.Deserialize(stringReader) as InputConfig;
            ApplyConfig(inputConfig);
        }
        catch(Exception e)
        {
            Logger.LogError("Exception while deserializing InputConfig : " + e.Message);
            Logger.LogError("Text : " + textRessource.text);
        }
    }

	/**
	 * Disables all the input modes and enable the first one available.
	 */ 
    private void ApplyConfig(InputConfig inputConfig)
    {
        // Builds a fresh name lookup table. Dictionary.Add throws on a duplicate mode name, and
        // the catch in Configure logs that exception.
        m_inputModes = new Dictionary<string, InputMode>();
        for(int i = 0; i < inputConfig.inputModeConfigs.Length; i++)
        {
            // Each mode lives as a component on the controller's own GameObject. SaveConfig later
            // collects them again with GetComponents.
            InputMode inputMode = gameObject.AddComponent<InputMode>();
            InputModeConfig inputModeConfig = inputConfig.inputModeConfigs[i];
            inputMode.m_name = inputModeConfig.name;
            inputMode.m_listenedEvents = new InputEvent[inputModeConfig.inputEventConfigs.Length];
            m_inputModes.Add(inputMode.m_name, inputMode);
		
            // Only the first configured mode becomes active, and it is enabled immediately,
            // without the one-frame delay that SetActiveInputMode uses.
            if ( i == 0 )
            {
                inputMode.IsEnabled = true;
                m_activeInputMode = inputMode;
                m_activeInputModeName = inputMode.m_name;
            }
            else
            {
                inputMode.IsEnabled = false;
            }

            for (int j = 0; j < inputMode.m_listenedEvents.Length; j++)
            {
                InputEvent inputEvent = new InputEvent();
                inputMode.m_listenedEvents[j] = inputEvent;

                InputEventConfig inputEventConfig = inputModeConfig.inputEventConfigs[j];
                inputEvent.name = inputEventConfig.name;
                inputEvent.eventType = inputEventConfig.eventType;
                inputEvent.mouseButton = inputEventConfig.mouseButton;
                // The three flags arrive as strings. A null or empty value gives the default:
                // false for enableOverUI and requireRWAccess, true for activeInCompositeMode.
                // bool.Parse throws on any text other than true or false, which ends ApplyConfig
                // in Configure's catch.
                if (!String.IsNullOrEmpty(inputEventConfig.enableOverUI))
                {
                    inputEvent.enableOverUI = bool.Parse(inputEventConfig.enableOverUI);
                }
                else
                {
                    inputEvent.enableOverUI = false;
                }
                if (!String.IsNullOrEmpty(inputEventConfig.requireRWAccess))
                {
                    inputEvent.requireRWAccess = bool.Parse(inputEventConfig.requireRWAccess);
                }
                else
                {
                    inputEvent.requireRWAccess = false;
                }
                if (!String.IsNullOrEmpty(inputEventConfig.activeInCompositeMode))
                {
                    inputEvent.activeInCompositeMode = bool.Parse(inputEventConfig.activeInCompositeMode);
                }
                else
                {
                    inputEvent.activeInCompositeMode = true;
                }

                inputEvent.keyComboChain = null;
                string keyComboChain = inputEventConfig.keyComboChain;
                // A platform-specific chain replaces the base one only when it is non-null. When
                // running in the editor, the editor variant takes precedence over the Mac variant.
                RuntimePlatform platform = Application.platform;
                if (Application.isEditor)
                {
                    if (inputEventConfig.keyComboChainInEditor != null)
                    {
                        keyComboChain = inputEventConfig.keyComboChainInEditor;
                    }
                }
                else if ((platform == RuntimePlatform.OSXPlayer) || (RuntimePlatform.OSXEditor == platform))
                {
                    if (inputEventConfig.keyComboChainOnMac != null)
                    {
                        keyComboChain = inputEventConfig.keyComboChainOnMac;
                    }
                }
                
                
                // A null chain or the literal "None" leaves keyComboChain null, and this block
                // does not set key.
                if (keyComboChain != null && !keyComboChain.Equals("None"))
                {
                    inputEvent.keyComboChain = KeyComboChain.Parse(keyComboChain);
                    if (inputEvent.keyComboChain != null)
                    {
                        // A chain made of one combo holding one key collapses into a plain key.
                        // For example, a chain that parses to a single combo containing one key
                        // stores that key and drops the chain. Any longer chain is kept, with key
                        // set to None, and InputMode reads this as the signal to take the combo
                        // path.
                        if (inputEvent.keyComboChain.keyCombos.Length == 1
                            && inputEvent.keyComboChain.keyCombos[0].keys.Length == 1)
                        {
                            inputEvent.key = inputEvent.keyComboChain.keyCombos[0].keys[0];
                            inputEvent.keyComboChain = null;
                        }
                        else
                        {
                            inputEvent.key = KeyCode.None;
                        }
                    }
                    else
                    {
                        Logger.LogError("Invalid key combo chain : " + inputEventConfig.keyComboChain + "\n");
                    }
                }
                // keyString is copied whatever the key settings are. InputMode uses it only for
                // events that are neither keyboard nor mouse events.
                inputEvent.keyString = inputEventConfig.keyString;
            }
        }
    }

    /// <summary>
    /// Does the reverse of ApplyConfig: it rebuilds an InputConfig from the InputMode components
    /// currently on the GameObject and writes the flags back as "True" or "False" strings.
    /// </summary>
    private void SaveConfig()
    {
        InputMode[] inputModes = GetComponents<InputMode>();
        if (inputModes != null)
        {
            InputConfig inputConfig = new InputConfig();
            inputConfig.inputModeConfigs = new InputModeConfig[inputModes.Length];
            for (int i = 0; i < inputConfig.inputModeConfigs.Length; i++)
            {
                InputMode inputMode = inputModes[i];
                InputModeConfig inputModeConfig = new InputModeConfig();
                inputConfig.inputModeConfigs[i] = inputModeConfig;
                inputModeConfig.inputEventConfigs = new InputEventConfig[inputMode.m_listenedEvents.Length];
                inputModeConfig.name = inputMode.m_name;
                for (int j = 0; j < inputModeConfig.inputEventConfigs.Length; j++)
                {
                    InputEvent inputEvent = inputMode.m_listenedEvents[j];

                    InputEventConfig inputEventConfig = new InputEventConfig();
                    inputModeConfig.inputEventConfigs[j] = inputEventConfig;
                    inputEventConfig.name = inputEvent.name;
                    inputEventConfig.eventType = inputEvent.eventType;
                    inputEventConfig.mouseButton = inputEvent.mouseButton;
                    inputEventConfig.keyComboChain = inputEvent.keyComboChain.ToString();
                    inputEventConfig.enableOverUI = inputEvent.enableOverUI.ToString();
                    inputEventConfig.requireRWAccess = inputEvent.requireRWAccess.ToString();
                    inputEventConfig.activeInCompositeMode = inputEvent.activeInCompositeMode.ToString();
                }
            }
            XmlUtils.Serialize(inputConfig, Application.dataPath + "/../Config/Input/" + m_xmlConfigName);
        }
        else
        {
            Logger.LogError("Unable to save config, no input modes found!\n");
        }
    }

	/**
	 * Enables the * input mode* corresponding to the name and disables the current one.
	 */
    public void SetActiveInputMode(string inputModeName)
    {
		// Selecting the mode that is already active returns early, so that mode is not disabled
		// and put through the one-frame delay again.
		if (m_activeInputMode.m_name.Equals(inputModeName))
		{
			return;
		}

		// An unknown name is logged by GetInputMode and leaves the current mode unchanged.
		InputMode inputMode = GetInputMode(inputModeName);
        if (inputMode != null)
        {
            if (m_activeInputMode != null)
            {
                m_activeInputMode.IsEnabled = false;
            }
            m_enableInputModeOnNextFrame = true;
            // For example, a call made during frame 100 stores 101, and Update enables the new
            // mode when it runs on frame 101.
            m_enableInputModeFrame = Time.frameCount + 1;
            m_activeInputMode = inputMode;
            m_activeInputModeName = m_activeInputMode.m_name;
        }
    }

    /// <summary>
    /// Only the mode name is stored. PopActiveInputMode restores the mode through
    /// SetActiveInputMode, so a restore also waits one frame.
    /// </summary>
    public void PushActiveInputMode()
    {
        m_inputModesStack.Push(m_activeInputModeName);
    }

    public void PopActiveInputMode()
    {
        // Popping an empty stack does nothing.
        if (m_inputModesStack.Count > 0)
        {
            SetActiveInputMode(m_inputModesStack.Pop());
        }
    }

    /**
	 * Tells whether the current input mode is the one specified using the name.
	 */
    public bool IsInputModeActive(string inputModeName)
    {
		// Compares against the selected mode's name, so a mode that has been switched to but not
		// yet enabled already counts as active.
		if (m_activeInputMode.m_name.Equals(inputModeName))
		{
			return true;
		}
		return false;
	}

	/**
	 * Retrives the input mode. 
	 */
    public InputMode GetInputMode(string inputModeName)
	{
        InputMode inputMode = null;
		if (!m_inputModes.TryGetValue(inputModeName, out inputMode))
		{
			Logger.LogError("Input mode : " + inputModeName + " does not exists!\n");
		}
		return inputMode;
	}

	/**
	 * Enables the active input mode on the next frame.
	 */ 
    public void Update()
    {
        if (m_enableInputModeOnNextFrame)
        {
            // The check is an exact match with the stored frame number, and the mode is enabled
            // only when Update runs on that frame.
            if (m_enableInputModeFrame == Time.frameCount)
            {
                m_enableInputModeOnNextFrame = false;
                m_activeInputMode.IsEnabled = true;
            }
        }
    }
}
