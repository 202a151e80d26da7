/*
 * Holds button color sets by type and looks them up statically. GetButtonTextSkin finds the
 * scene's UISkin on first use and caches it. It returns the first entry whose type matches,
 * falling back to the list's first entry. With no UISkin or an empty list it returns a new
 * ButtonText with the default colors.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.UI
{

    public class UISkin : MonoBehaviour
    {
        public enum ButtonTextType
        {
            Default,
            Main,
            Special
        }


        [System.Serializable]
        public class ButtonText
        {
            public ButtonTextType type;
            public Color offColor = Color.white;
            public Color offTextColor = Color.black;
            public Color hoverColor = Color.grey;
            public Color hoverTextColor = Color.white;
            public Color clickedColor = Color.red;
            public Color clickedTextColor = Color.white;
        }

        public List<ButtonText> buttonTextList;
        static UISkin _instance;

        public static ButtonText GetButtonTextSkin(ButtonTextType type)
        {
            // Unity's null check is also true once the cached skin has been destroyed, so a new
            // one is searched for.
            if (_instance == null)
            {
                _instance = FindObjectOfType<UISkin>();
            }
            if (_instance == null)
            {
                return new ButtonText();
            }

            if (_instance.buttonTextList.Count == 0)
            {
                return new ButtonText();
            }

            for (int i = 0; i < _instance.buttonTextList.Count; i++)
            {
                if (_instance.buttonTextList[i].type == type)
                {
                    // The stored entry itself is returned, so changes a caller makes to it affect
                    // every later lookup.
                    return _instance.buttonTextList[i];
                }
            }
            return _instance.buttonTextList[0];
        }
    }


}
