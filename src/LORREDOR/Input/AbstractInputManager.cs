/*
 * Defines the XML-mapped input configuration (config, modes, events) and the runtime objects an
 * input event becomes, including parsing of key combo chains. A chain string is split on commas
 * into combos, and each combo is split on '+' into KeyCode values. ToString on KeyCombo and
 * KeyComboChain rebuilds the same separators, so a parsed chain prints back in its stored syntax,
 * minus any spaces around the commas. The config classes keep the flags and the key text as raw
 * strings, while InputEvent holds typed values with defaults.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace LORREDOR.Input
{
    [Serializable]
    public class InputConfig
    {
        [XmlArray("InputModeConfigs")]
        public InputModeConfig[] inputModeConfigs;
    }

    [Serializable]
    public class InputModeConfig
    {
        [XmlAttribute("Name")]
        public string name;
        [XmlArray("InputEventConfigs")]
        public InputEventConfig[] inputEventConfigs;
    }
    
    /// <summary>
    /// One event as read from XML, with every field an attribute; the three flag fields stay
    /// strings here, unlike their bool counterparts in InputEvent.
    /// </summary>
    [Serializable]
    public class InputEventConfig
    {
        [XmlAttribute("Name")]
        public string name;
        [XmlAttribute("EventType")]
        public InputEventType eventType;
        [XmlAttribute("MouseButton")]
        public MouseButton mouseButton;
        [XmlAttribute("KeyString")]
        public string keyString;
        /// <summary>
        /// Comma-separated combos of '+'-joined KeyCode names, in the syntax KeyComboChain.Parse
        /// reads.
        /// </summary>
        [XmlAttribute("KeyComboChain")]
        public string keyComboChain;
        //Key combo chain for Mac
        [XmlAttribute("KeyComboChainOnMac")]
        public string keyComboChainOnMac;
        //Key combo chain for Unity Editor
        [XmlAttribute("KeyComboChainInEditor")]
        public string keyComboChainInEditor;
        [XmlAttribute("EnableOverUI")]
        public string enableOverUI;
        [XmlAttribute("RequireRWAccess")]
        public string requireRWAccess;
        [XmlAttribute("ActiveInCompositeMode")]
        public string activeInCompositeMode;
    }


    //Runtime config
    [Serializable]
    public class KeyCombo
    {
        public KeyCode[] keys;

        /// <summary>
        /// Joins the keys with '+' and no trailing separator: keys {LeftControl, S} print as
        /// "LeftControl+S", and an empty array prints an empty string.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();
            for (int i = 0; i < keys.Length; i++)
            {
                sBuilder.Append(keys[i]);
                if (i < keys.Length - 1)
                {
                    sBuilder.Append('+');
                }
            }
            return sBuilder.ToString();
        }
    }

    [Serializable]
    public class KeyComboChain
    {
        public KeyCombo[] keyCombos;

        /// <summary>
        /// Returns null for an empty string and also when any key name fails, so a chain is either
        /// complete or absent. Example: "LeftControl+Z, LeftControl+Y" gives two combos of two keys
        /// each; Trim drops the space after the comma before the '+' split.
        /// </summary>
        public static KeyComboChain Parse(string sKeyComboChain)
        {
            if(sKeyComboChain.Length == 0)
            {
                return null;
            }

            KeyComboChain keyComboChain = new KeyComboChain();

            string[] splits = sKeyComboChain.Split(',');
            keyComboChain.keyCombos = new KeyCombo[splits.Length];
            for (int i = 0; i < splits.Length; i++)
            {
                KeyCombo keyCombo = new KeyCombo();
                keyComboChain.keyCombos[i] = keyCombo;
                string[] keySplits = splits[i].Trim().Split('+');
                keyCombo.keys = new KeyCode[keySplits.Length];
                for(int j = 0; j < keySplits.Length; j++)
                {
                    string keySplit = keySplits[j];
                    try
                    {
                        // Enum.Parse looks the text up among the KeyCode members; text it cannot
                        // resolve throws and is reported below.
                        KeyCode keyCode = (KeyCode)(Enum.Parse(typeof(KeyCode), keySplit));
                        keyCombo.keys[j] = keyCode;
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("Error parsing Key : " + keySplit + "\nException : " + e.Message + "\nStackTrace :\n" + e.StackTrace);
                        // Abandons the whole chain, not just this combo.
                        return null;
                    }
                }
            }

            return keyComboChain;
        }

        /// <summary>
        /// Inverse of Parse: combos are joined with ',' and no spaces, so the example above prints
        /// "LeftControl+Z,LeftControl+Y".
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();
            for(int i = 0; i < keyCombos.Length; i++)
            {
                sBuilder.Append(keyCombos[i].ToString());
                if (i < keyCombos.Length - 1)
                {
                    sBuilder.Append(',');
                }
            }
            return sBuilder.ToString();
        }
    }
    
    /// <summary>
    /// Runtime form of an event; by default it is off over UI, needs no RW access and is active in
    /// composite mode.
    /// </summary>
    [Serializable]
    public class InputEvent
    {
        public string name;
        public InputEventType eventType;
        public MouseButton mouseButton;
        public KeyCode key;
        public KeyComboChain keyComboChain;
        public string keyString;
        public bool enableOverUI = false;
        public bool requireRWAccess = false;
        public bool activeInCompositeMode = true;

        /// <summary>
        /// Only the bits under EDeviceMask are compared, so any mouse event type matches, whatever
        /// its other bits hold.
        /// </summary>
        public static bool IsMouseEventType(InputEventType inputEventType)
        {
            return (inputEventType & (InputEventType.EDeviceMask)) == InputEventType.EMouse;
        }

        public static bool IsKeyboardEventType(InputEventType inputEventType)
        {
            return (inputEventType & (InputEventType.EDeviceMask)) == InputEventType.EKeyboard;
        }
    }
}
