/*
 * Shows one tooltip that follows the mouse, chosen from three sources in priority order: UI, then
 * intermediate, then scene object. Each source setter stores its text and runs Process again,
 * which picks the first non-empty text, localizes and sizes it, and shows or hides the object.
 * LateUpdate moves the tooltip every frame to keep it on screen. While a mouse button is held it
 * hides the tooltip by scale.
 */
using LORREDOR.UI.Interface;
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.UI
{
    using Input = UnityEngine.Input;
    public class TooltipController : MonoBehaviour, ITooltipController
    {
        private Text m_uiText;
        private string m_text;
        private RectTransform m_text_transform;
        private RectTransform m_rect_transform;
        private LayoutElement m_text_layout;

        private bool _enableScenePickedItemInfoTooltip;

        public float maxWidth = 200f;
        public delegate string TextProcessing(string text);

        public TextProcessing ProcessText;

        /// <summary>
        /// Slots 0, 1 and 2 hold the UI, intermediate and scene-object texts, and a lower index
        /// wins when it is non-empty.
        /// </summary>
        private string[] _texts = new string[3];
        public string UITooltip {
            set { _texts[0] = value; Process(); }
        }
        public string IntermediateTooltip {
            set { _texts[1] = value; Process(); }
        }
        public string SceneObjectTooltip {
            set { _texts[2] = value; Process(); }
        }


        public Vector2 positioningOffset;

        public bool Visible
        {
            get
            {
                return gameObject.activeSelf;
            }
            set
            {
                // Showing is refused while the application is not focused.
                gameObject.SetActive(value && Application.isFocused);
            }
        }

        public bool IsCentered
        {
            get; set;
        }

        public bool EnableScenePickedItemInfoTooltip {
            get {
                return _enableScenePickedItemInfoTooltip;
            }
            set {
                _enableScenePickedItemInfoTooltip = value;
            }
        }


        void Awake()
        {
            UIMainController.Instance.RegisteTooltipController(this);
            m_uiText = GetComponentInChildren<Text>();
            m_text_transform = m_uiText.GetComponent<RectTransform>();
            m_rect_transform = GetComponent<RectTransform>();
            m_text_layout = m_uiText.GetComponent<LayoutElement>();
            // With all slots empty, this first Process hides the tooltip.
            Process();
        }

        /// <summary>
        /// Running in LateUpdate places the tooltip after this frame's other updates.
        /// </summary>
        void LateUpdate()
        {
            SetCorrectPosition();
        }

        void SetCorrectPosition()
        {
            if (IsCentered)
            {
                // Centered mode puts the tooltip half its text width left of the cursor and 20
                // units lower.
                transform.position = Input.mousePosition - new Vector3(m_text_transform.rect.width / 2, 20, 0);
            }
            else
            {
                transform.position = Input.mousePosition + (Vector3)positioningOffset;
            }
            Vector3 pos = transform.position;
            // Keeps the right edge on screen: with a 1920 screen, width 200 and x 1800, x becomes
            // 1720.
            if (pos.x + m_rect_transform.rect.width > Screen.width)
            {
                pos.x = Screen.width - m_rect_transform.rect.width;
            }
            // Keeps y at least the rect height: at y 50 with height 80, y becomes 80.
            if (m_rect_transform.rect.height - pos.y > 0)
            {
                pos.y = m_rect_transform.rect.height;
            }
            transform.position = pos;

            if (ManipulationsManager.GetInstance().ManipMode != ManipMode.PushPull)
            {
                // Scale zero hides the tooltip while any mouse button is down without deactivating
                // it, and in PushPull mode it stays visible.
                transform.localScale = Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2) ? Vector3.zero : Vector3.one;
            }
            else
            {
                transform.localScale = Vector3.one;
            }
        }

        void Process()
        {
            string text = _texts[0];
            // Falls back through the slots: with UI null, intermediate empty and scene "Chair",
            // the text is "Chair".
            if (string.IsNullOrEmpty(text))
            {
                text = _texts[1];
            }
            if (string.IsNullOrEmpty(text))
            {
                text = _texts[2];
            }

            if (!string.IsNullOrEmpty(text))
            {
                // Layout work runs only when the chosen text differs from the last one, so setters
                // that repeat the same text do little.
                if (m_text != text)
                {
                    // Literal backslash-n sequences in the localized text become real line breaks.
                    string s = UIMainController.Instance.Localize(text).Replace("\\n", "\n");
                    m_uiText.text = s;
                    // -1 clears the preferred width, so the forced canvas update measures the
                    // text's natural width.
                    m_text_layout.preferredWidth = -1;
                    // As the last sibling, the tooltip draws above the other UI under the same
                    // parent.
                    transform.SetAsLastSibling();
                    Canvas.ForceUpdateCanvases();
                    // Text wider than maxWidth is capped to it: a natural width of 320 becomes 200
                    // with the default.
                    if (m_text_transform.sizeDelta.x > maxWidth)
                    {
                        m_text_layout.preferredWidth = maxWidth;
                    }
                    SetCorrectPosition();
                    gameObject.SetActive(Application.isFocused);
                }
            }
            else
            {
                if (gameObject.activeSelf == true)
                    gameObject.SetActive(false);
            }
            // The text is kept even when empty, so the same text after a clear is processed again.
            m_text = text;
        }
    }

}
