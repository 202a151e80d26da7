/*
 * Edit panel that binds one NoteController's display options to toggles, a transparency slider,
 * size toggles, color swatches and input fields. Awake builds the color swatch rows from the
 * guideline note configuration and attaches listeners that forward each widget change to whichever
 * controller is current. EditNote then switches the controller, moves the delete subscription to
 * it and copies its model into the widgets. Setting toggle and slider values there raises their
 * listeners when a value changes, which writes the same values back to the controller. The
 * controller's delete event closes the window.
 */
using System;
using LORREDOR.Displayer.Note;
using LORREDOR.UI.Interface;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace LORREDOR.UI
{
    public class PanelNoteController : MonoBehaviour
    {
        public LORREDORWindowVerticalContent content;
        /// <summary>
        /// In Awake, each of these toggles forwards its state to one show flag of the current note.
        /// </summary>
        public Toggle t_name;
        public Toggle t_label;
        public Toggle t_code;
        public Toggle t_image;
        public Toggle t_comment;
        public Toggle t_webLink;
        public Toggle t_listContent;
        public Slider transparencySlider;
        /// <summary>
        /// A size toggle sets a size only when switched on; switching one off does nothing.
        /// </summary>
        public Toggle r_textSmall;
        public Toggle r_textMedium;
        public Toggle r_textLarge;
        public Toggle r_thumbSmall;
        public Toggle r_thumbMedium;
        public Toggle r_thumbLarge;
        public Toggle t_bgArrow;
        public Toggle t_bgBubble;
        /// <summary>
        /// First swatch of each color row; CreateColorButtons clones it for the remaining colors,
        /// and SelectColorInColorPicker searches its siblings.
        /// </summary>
        public Toggle t_textColor;
        public Toggle t_noteColor;
        public InputField inputLink;
        public InputField inputComment;

        /// <summary>
        /// Callback passed in with the note in EditNote and invoked by RemoveNote.
        /// </summary>
        private Action _noteDelete;
        private NoteController _controller;
        private ColorToggleFactory _colorToggleFactory;
        /// <summary>
        /// When false, EditNote rebinds the controller and callback but leaves the widgets
        /// untouched.
        /// </summary>
        private bool _enableRefresh = true;
        public NoteController NoteController => _controller;

        /// <summary>
        /// Called by Zenject injection to supply the factory that clones color swatches.
        /// </summary>
        [Inject, UsedImplicitly]
        private void Init(ColorToggleFactory colorToggleFactory)
        {
            _colorToggleFactory = colorToggleFactory;
        }

        #region Mono

        /// <summary>
        /// Listeners read _controller when they fire, so they act on the note that EditNote set
        /// last.
        /// </summary>
        void Awake()
        {
            SetColorPalettes();

            t_name.onValueChanged.AddListener(x =>
            {
                _controller.ShowItemName(x);
            });

            t_label.onValueChanged.AddListener(x =>
            {
                _controller.ShowItemLabel(x);
            });

            t_code.onValueChanged.AddListener(x =>
            {
                _controller.ShowItemCode(x);
            });

            t_image.onValueChanged.AddListener(x =>
            {
                _controller.ShowItemThumbnail(x);
            });

            t_comment.onValueChanged.AddListener(x =>
            {
                _controller.ShowComment(x);
            });

            t_webLink.onValueChanged.AddListener(x =>
            {
                _controller.ShowWebLink(x);
            });

            t_listContent.onValueChanged.AddListener(x =>
            {
                _controller.ShowContentList(x);
            });

            t_bgArrow.onValueChanged.AddListener(x =>
            {
                SetBackgroundStyle();
            });

            t_bgBubble.onValueChanged.AddListener(x =>
            {
                SetBackgroundStyle();
            });

            inputLink.onEndEdit.AddListener(x =>
            {
                _controller.SetWebLink(x);
            });

            inputComment.onEndEdit.AddListener(x =>
            {
                _controller.SetComment(x);
            });

            // Changes only the alpha and keeps the current RGB of the background color.
            transparencySlider.onValueChanged.AddListener(x =>
            {
                var color = _controller.Model.BackgroundColor;
                color.a = x;
                _controller.SetBackgroundColor(color);
            });

            r_textSmall.onValueChanged.AddListener(x =>
            {
                if (x)
                    _controller.SetTextSize(Displayer.Note.Size.Small);
            });
            r_textMedium.onValueChanged.AddListener(x =>
            {
                if (x)
                    _controller.SetTextSize(Displayer.Note.Size.Medium);
            });
            r_textLarge.onValueChanged.AddListener(x =>
            {
                if (x)
                    _controller.SetTextSize(Displayer.Note.Size.Large);
            });

            r_thumbSmall.onValueChanged.AddListener(x =>
            {
                if (x)
                    _controller.SetThumbnailSize(Displayer.Note.Size.Small);
            });
            r_thumbMedium.onValueChanged.AddListener(x =>
            {
                if (x)
                    _controller.SetThumbnailSize(Displayer.Note.Size.Medium);
            });
            r_thumbLarge.onValueChanged.AddListener(x =>
            {
                if (x)
                    _controller.SetThumbnailSize(Displayer.Note.Size.Large);
            });
        }

        #endregion

        /// <summary>
        /// Moves the delete subscription from the previous controller to nc, so only the note being
        /// edited can close the window, then fills the widgets from its model.
        /// </summary>
        public void EditNote(NoteController nc, System.Action delete)
        {
            if (_controller != null)
            {
                _controller.OnDelete -= CloseWindow;
            }

            _controller = nc;
            if (_controller != null)
            {
                _controller.OnDelete += CloseWindow;
            }

            _noteDelete = delete;

            if (!_enableRefresh)
            {
                return;
            }

            var model = _controller.Model;

            t_name.isOn = model.ShowItemName;
            t_label.isOn = model.ShowLabel;
            t_code.isOn = model.ShowItemCode;
            t_image.isOn = model.ShowItemThumbnail;
            t_comment.isOn = model.ShowComment;
            t_webLink.isOn = model.ShowWebLink;
            inputLink.text = model.WebLink;
            inputComment.text = model.Comment;

            //Resize Comment input field according to comment lines
            var text = inputComment.textComponent;
            // Measures preferredHeight on the detached text component holding the whole comment,
            // then reattaches it and applies that height.
            inputComment.textComponent = null;
            text.text = inputComment.text;
            var height = text.preferredHeight;
            inputComment.textComponent = text;
            inputComment.textComponent.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);

            transparencySlider.value = model.BackgroundColor.a;
            // Selects the swatch whose RGB matches the model; background alpha is shown by the
            // slider instead.
            SelectColorInColorPicker(t_textColor, _controller.Model.FontColor);
            SelectColorInColorPicker(t_noteColor, _controller.Model.BackgroundColor);

            // An unlisted size leaves the size toggles as they were.
            switch (model.TextSize)
            {
                case Displayer.Note.Size.Small:
                    r_textSmall.isOn = true;
                    break;
                case Displayer.Note.Size.Medium:
                    r_textMedium.isOn = true;
                    break;
                case Displayer.Note.Size.Large:
                    r_textLarge.isOn = true;
                    break;
            }

            switch (model.ThumbnailSize)
            {
                case Displayer.Note.Size.Small:
                    r_thumbSmall.isOn = true;
                    break;
                case Displayer.Note.Size.Medium:
                    r_thumbMedium.isOn = true;
                    break;
                case Displayer.Note.Size.Large:
                    r_thumbLarge.isOn = true;
                    break;
            }

            var backgroundStyle = model.BackgroundStyle;
            // The two background toggles are decoded from the style enum; SetBackgroundStyle
            // encodes them back.
            t_bgArrow.isOn = backgroundStyle == BackgroundStyle.Arrow ||
                             backgroundStyle == BackgroundStyle.BubbleAndArrow;
            t_bgBubble.isOn = backgroundStyle == BackgroundStyle.Bubble ||
                              backgroundStyle == BackgroundStyle.BubbleAndArrow;

            t_listContent.isOn = model.ShowContentList;

            content.Refresh();
        }

        /// <summary>
        /// A row is built only when the config and its color array exist; otherwise the template
        /// toggle stays alone, with no color listener.
        /// </summary>
        public void SetColorPalettes()
        {
            var noteConfig = GuidelineManager.GetInstance().NoteConfig;
            if (noteConfig != null)
            {
                if (noteConfig.NoteColors != null)
                {
                    CreateColorButtons(t_noteColor, noteConfig.NoteColors, SetBackgroundColor);
                }

                if (noteConfig.TextColors != null)
                {
                    CreateColorButtons(t_textColor, noteConfig.TextColors, SetFontColor);
                }
            }
        }

        public void RemoveNote()
        {
            _noteDelete.Invoke();
        }

        /// <summary>
        /// Unsubscribes first, so a later delete of the same note does not call back into a closed
        /// window, then closes the LORREDORWindow on this object.
        /// </summary>
        public void CloseWindow()
        {
            if (_controller != null)
            {
                _controller.OnDelete -= CloseWindow;
            }

            GetComponent<LORREDORWindow>().Close();
        }

        #region Colors

        /// <summary>
        /// Create the color buttons dinamicaly according the colors of the note configuration
        /// </summary>
        /// <param name="b"></param>
        /// <param name="colorList"></param>
        /// <param name="eventHandler"></param>
        void CreateColorButtons(Toggle b, Color[] colorList, Action<Color> eventHandler)
        {
            // The template b takes the first color, and each further color gets a factory clone
            // placed under the same parent without keeping the world position; e.g. three colors
            // give b plus two clones. The color variable is declared inside the loop, so each
            // listener captures its own swatch and passes its Graphic color when switched on.
            for (int i = 0; i < colorList.Length; i++)
            {
                var color = b;

                if (i > 0)
                {
                    color = _colorToggleFactory.Create(b);
                    color.transform.SetParent(b.transform.parent, false);
                }

                color.GetComponent<Graphic>().color = colorList[i];
                color.onValueChanged.AddListener(x =>
                {
                    if (x) eventHandler.Invoke(color.GetComponent<Graphic>().color);
                });
            }
        }

        /// <summary>
        /// Sets the background color for selected note
        /// </summary>
        /// <param name="color"></param>
        void SetBackgroundColor(Color color)
        {
            // Keeps the current alpha, so picking a swatch does not undo the transparency slider.
            color.a = _controller.Model.BackgroundColor.a;
            _controller.SetBackgroundColor(color);
        }

        /// <summary>
        /// Sets the font color for selected note
        /// </summary>
        /// <param name="color"></param>
        void SetFontColor(Color color)
        {
            _controller.SetFontColor(color);
        }

        #endregion

        void SetBackgroundStyle()
        {
            // Arrow and bubble both on give BubbleAndArrow, one alone gives that style, and
            // neither gives None.
            _controller.SetBackgroundStyle(t_bgArrow.isOn
                ? t_bgBubble.isOn
                    ? BackgroundStyle.BubbleAndArrow
                    : BackgroundStyle.Arrow
                : t_bgBubble.isOn
                    ? BackgroundStyle.Bubble
                    : BackgroundStyle.None);
        }

        /// <summary>
        /// Selects the color button matching the given color in the color picker; this operation is expensive.
        /// </summary>
        private void SelectColorInColorPicker(Toggle t, Color c)
        {
            Debug.Log($"SelectColorInColorPicker {t.name} {c}");
            // Scans all siblings of t, compares RGB exactly and ignores alpha, then turns on the
            // first match; with no match no swatch changes. Every sibling is expected to carry a
            // Graphic and a Toggle.
            for (int i = 0; i < t.transform.parent.childCount; i++)
            {
                var graphic = t.transform.parent.GetChild(i).GetComponent<Graphic>();
                if (graphic.color.r == c.r && graphic.color.g == c.g && graphic.color.b == c.b)
                {
                    graphic.GetComponent<Toggle>().isOn = true; //Select only a color button
                    break;
                }
            }
        }

        /// <summary>
        /// Drops the delete subscription so the controller no longer calls CloseWindow on this
        /// destroyed panel.
        /// </summary>
        void OnDestroy()
        {
            if (_controller != null)
            {
                _controller.OnDelete -= CloseWindow;
            }
        }

        /// <summary>
        /// Zenject placeholder factories taking a UnityEngine.Object argument; CreateColorButtons
        /// calls ColorToggleFactory with the template toggle for each extra swatch.
        /// </summary>
        public class Factory : PlaceholderFactory<UnityEngine.Object, PanelNoteController>
        {
        }

        public class ColorToggleFactory : PlaceholderFactory<UnityEngine.Object, Toggle>
        {
        }
    }
}
