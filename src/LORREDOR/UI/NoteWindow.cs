/*
 * Displays one note as an on-screen panel anchored to a world point. Each model change shows or
 * hides the label, name, thumbnail, code, comment, content list and link, applies colors and font
 * size, then schedules a resize. The resize stacks the active parts top to bottom, sizes the
 * scrolling content and the panel within fixed limits, repositions the pointing arrow, and raises
 * ReadyForShooting once any thumbnail request has finished. Position updates project the world
 * point to the screen, and the base class's minimized, visible and occluded flags choose which of
 * the minimized button, enlarged panel and arrow are active. Thumbnails come from the asset
 * manager's cache or from an asynchronous request, and are scaled before the layout pass.
 */
using System.Collections;
using LORREDOR.Displayer.Note;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections.Generic;

namespace LORREDOR.UI
{
    public class NoteWindow : HUDNoteV2
    {
        public Text author;
        /// <summary>
        /// OnMinimizedChanged activates one of enlarged and minimized and deactivates the other;
        /// SetVisibility may then hide the active one.
        /// </summary>
        public GameObject enlarged;
        public Button minimized;
        public Text minimizedLabel;
        public Text label;
        public Text noteName;
        public RawImage image;
        public Text code;
        public Text comment;
        public Text list;
        public RectTransform link;
        public NoteArrow arrow;
        public Button minimize;
        public Button edit;
        public Button delete;
        public RectTransform panel;
        public RectTransform content;

        /// <summary>
        /// Upper bound in pixels on the thumbnail's longer side, applied before the size scale in
        /// RefreshImageSize.
        /// </summary>
        private const int IMAGE_MAX_SIZE = 200;

        /// <summary>
        /// Scales applied to the capped thumbnail side for each ThumbnailSize; e.g. a 400x200 image
        /// at Medium becomes 150x75.
        /// </summary>
        private const float IMAGE_LARGE = 1f;
        private const float IMAGE_MEDIUM = 0.75f;
        private const float IMAGE_SMALL = .5f;

        // Note sizes
        private const int NOTE_WIDTH_LARGE = 240;
        private const int NOTE_WIDTH_MEDIUM = 190;
        private const int NOTE_WIDTH_SMALL = 140;

        /// <summary>
        /// Limits used by DoResize: the panel width is clamped between PanelWidth and 500, and the
        /// visible content height is capped at 485 and floored at 15 before the 38 units for the
        /// top bar and margins are added.
        /// </summary>
        private const int NOTE_MAX_WIDTH_SIZE = 500;
        private const int NOTE_MAX_HEIGHT_SIZE = 485;
        private const int BOTTOM_SPACE = 15;
        private const int MIN_HEIGHT = 15;
        private const int TOPBAR_AND_MARGINS = 38;

        /// <summary>
        /// _thumbnailRequested is set when the first request starts, so later model changes only
        /// rescale; _thumbnailRequestDone lets DoResize raise ReadyForShooting only after the
        /// texture arrived or the request failed.
        /// </summary>
        private bool _thumbnailRequested;
        private bool _thumbnailRequestDone;
        /// <summary>
        /// Texture obtained through the asset manager; OnDestroy releases the texture reference by
        /// thumbnail id only when this is non-null.
        /// </summary>
        private Texture2D _thumbnail;

        private bool _arrowOccluded;
        private bool _readyForShooting;

        /// <summary>
        /// Optional width resizer; when present, its resize event reruns DoResize, and DoResize
        /// keeps its minimum size equal to PanelWidth.
        /// </summary>
        [SerializeField]
        private LibraryResizer sideResizer;

        /// <summary>
        /// Background element whose Image takes the bubble color and whose rect bounds the arrow
        /// position in RefreshArrow.
        /// </summary>
        [SerializeField]
        private RectTransform _scrollViewElementRect;

        /// <summary>
        /// Only DoResize sets this here, and only to true.
        /// </summary>
        public bool ReadyForShooting
        {
            set => _readyForShooting = value;
            get => _readyForShooting;
        }

        /// <summary>
        /// Minimum panel width, which follows the thumbnail size while thumbnails are shown; with
        /// thumbnails off, or an unlisted size, it is the small width of 140.
        /// </summary>
        private int PanelWidth
        {
            get
            {
                if (Controller.Model.ShowItemThumbnail)
                {
                    switch (Controller.Model.ThumbnailSize)
                    {
                        case Displayer.Note.Size.Large:
                            return NOTE_WIDTH_LARGE;
                        case Displayer.Note.Size.Medium:
                            return NOTE_WIDTH_MEDIUM;
                        case Displayer.Note.Size.Small:
                            return NOTE_WIDTH_SMALL;
                    }
                }

                return NOTE_WIDTH_SMALL;
            }
        }

        #region Mono

        /// <summary>
        /// Reparents the note to the canvas and wires the buttons and the base-class property
        /// events. It then calls OnMinimizedChanged directly, so the current state is applied
        /// without waiting for a change event.
        /// </summary>
        void Start()
        {
            transform.SetParent(CanvasCameraController.Instance.CanvasRectTransform);

            minimize.onClick.AddListener(() =>
            {
                pIsMinimized.Value = true;
            });
            edit.onClick.AddListener(EditNote);
            delete.onClick.AddListener(RemoveNote);
            pIsMinimized.OnValueChanged += OnMinimizedChanged;
            OnMinimizedChanged(pIsMinimized.Value);
            minimized.onClick.AddListener(() => { pIsMinimized.Value = false; });

            pIsVisible.OnValueChanged += OnVisibilityChanged;
            pIsOccluded.OnValueChanged += OnOccludedChanged;

            link.GetComponentInChildren<Button>().onClick.AddListener(() => Application.OpenURL(Controller.Model.WebLink));

            // The note starts minimized when a screenshot manager exists and its UI settings ask
            // for it; this runs after the handler is attached, so the panels follow.
            if (ScreenshoterManager.GetInstance() != null && ScreenshoterManager.GetInstance().UISettings.MinimizeNote)
            {
                pIsMinimized.Value = true;
            }

            // SetParent keeps the world transform, so the local scale is reset to one under the
            // canvas.
            transform.localScale = new Vector3(1f, 1f, 1f);

            if (sideResizer != null)
            {
                sideResizer.onResize += DoResize;
            }
        }

        /// <summary>
        /// Releases the thumbnail reference by id and detaches from the resizer, so the resizer no
        /// longer calls DoResize on this note.
        /// </summary>
        private void OnDestroy()
        {
            if (_thumbnail != null)
            {
                _thumbnail = null;
                AssetManager.GetInstance().RemoveReferenceOnTexture(Controller.Model.ItemThumbnail?.Id);
            }

            if (sideResizer != null)
            {
                sideResizer.onResize -= DoResize;
            }
        }

        /// <summary>
        /// Skipped entirely while DisablePositionRefresh is set. Otherwise the note is placed at
        /// the screen projection of WorldPosition; when that point is on screen, the note is shown,
        /// the panel is offset by the model's screen offset and kept inside the screen, and the
        /// arrow is updated. The base update runs afterwards, then z and rotation are zeroed so the
        /// note lies flat on the canvas.
        /// </summary>
        protected override void UpdateNotePosition()
        {
            if (DisablePositionRefresh)
                return;

            Interface.UIMainController.PositionSpriteOnScreen(this.transform, WorldPosition);

            if (Interface.UIMainController.IsPointOnScreen(WorldPosition))
            {
                pIsVisible.Value = true;

                panel.transform.localPosition = Controller.Model.ScreenPositionOffset;

                // Screen clamping is skipped whenever a screenshot manager instance exists.
                if (!ScreenshoterManager.GetInstance())
                {
                    Interface.UIMainController.ForceInsideScreen(panel.transform);
                }

                RefreshArrow();
            }
            else
            {
                pIsVisible.Value = false;
            }


            base.UpdateNotePosition();
            Vector3 newPos = transform.localPosition;
            newPos.z = 0f;
            transform.localPosition = newPos;

            transform.localRotation = Quaternion.identity;
        }

        #endregion

        #region Model Change Override

        /// <summary>
        /// Pushes every displayed model field into the widgets, then starts Resize on every call,
        /// because visibility and text changes alter part heights.
        /// </summary>
        protected override void OnModelChanged(NoteModel model)
        {
            base.OnModelChanged(model);
            author.text = model.Author;
            label.gameObject.SetActive(model.ShowLabel);
            label.text = model.Label;
            minimizedLabel.text = model.Label;
            noteName.gameObject.SetActive(model.ShowItemName);
            noteName.text = model.ItemName;
            code.gameObject.SetActive(model.ShowItemCode);
            code.text = model.ItemCode;
            // The image is active only when thumbnails are on and the thumbnail id is non-empty.
            // RequestThumbnail runs at most once per window; later changes only rescale the
            // texture already held.
            image.gameObject.SetActive(model.ShowItemThumbnail && !string.IsNullOrEmpty(model.ItemThumbnail?.Id));
            if (model.ShowItemThumbnail)
            {
                if (!_thumbnailRequested)
                {
                    RequestThumbnail();
                }
                else
                {
                    StartCoroutine(RefreshImageSize());
                }
            }

            comment.gameObject.SetActive(model.ShowComment);
            comment.text = model.Comment;

            list.gameObject.SetActive(model.ShowContentList);
            // The local list shadows the field, so the text is written through this.list. Entries
            // are sorted by Display with string.Compare and joined with newlines; e.g. [b, a]
            // gives "a\nb", and an empty list leaves the text null.
            if (model.ShowContentList) 
            {
                var list = model.ContentList.DisplayList;
                list.Sort((x, y) => string.Compare(x.Display, y.Display));
                string l = null;
                for (int i = 0; i < list.Count; i++)
                {
                    if(string.IsNullOrEmpty(l)) l = "";
                    else l += "\n";

                    l += list[i].Display;
                }

                this.list.text = l;
            }

            // The link is shown only with a non-empty URL, while the tooltip is set whenever
            // ShowWebLink is on.
            link.gameObject.SetActive(model.ShowWebLink && !string.IsNullOrEmpty(model.WebLink));
            if (model.ShowWebLink)
            {
                link.GetComponentInChildren<Tooltip>().tooltip = model.WebLink;
            }

            // Only the bubble styles keep the panel background visible; Arrow and None make it
            // fully transparent, while the minimized button and the arrow keep the model's color
            // including alpha.
            var showBubble = model.BackgroundStyle == BackgroundStyle.Bubble ||
                             model.BackgroundStyle == BackgroundStyle.BubbleAndArrow;
            var bgColor = model.BackgroundColor;
            if (!showBubble)
                bgColor.a = 0f;
            
            _scrollViewElementRect.gameObject.GetComponent<Image>().color = bgColor;
            minimized.GetComponentInChildren<Image>().color = model.BackgroundColor;

            arrow.color = model.BackgroundColor;
            arrow.enabled = model.BackgroundStyle == BackgroundStyle.BubbleAndArrow ||
                            model.BackgroundStyle == BackgroundStyle.Arrow;

            code.color = model.FontColor;
            comment.color = model.FontColor;
            list.color = model.FontColor;
            label.color = model.FontColor;
            noteName.color = model.FontColor;
            minimized.GetComponentInChildren<Text>().color = model.FontColor;

            // Small, or any unlisted size, stays at 10; Medium gives 12 and Large 18.
            int fontSize = 10;
            switch (model.TextSize)
            {
                case Displayer.Note.Size.Medium:
                    fontSize = 12;
                    break;
                case Displayer.Note.Size.Large:
                    fontSize = 18;
                    break;
            }

            label.fontSize = fontSize;
            noteName.fontSize = fontSize;
            code.fontSize = fontSize;
            comment.fontSize = fontSize;
            list.fontSize = fontSize;

            StartCoroutine(Resize());
        }

        #endregion

        #region Resize

        /// <summary>
        /// Wait for next frame to resize the note.
        /// </summary>
        /// <returns></returns>
        IEnumerator Resize()
        {
            // Forces a canvas update and waits for two end-of-frame points, so DoResize reads the
            // rect heights of the new text and layout.
            Canvas.ForceUpdateCanvases();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            DoResize();
        }


        /// <summary>
        /// Resize the note window to adjust its hieigth with the content.
        /// </summary>
        public void DoResize()
        {
            // nextItemY accumulates the heights of the active parts in a fixed order: label, name,
            // image, code, comment, list, then link. Each part is placed directly below the
            // previous one.
            float nextItemY = 0;
            float panelX = 0;

            if (label.gameObject.activeSelf)
            {
                label.transform.localPosition = Vector3.down * nextItemY;
                nextItemY += label.GetComponent<RectTransform>().rect.height;
            }

            if (noteName.gameObject.activeSelf)
            {
                noteName.transform.localPosition = Vector3.down * nextItemY;
                nextItemY += noteName.GetComponent<RectTransform>().rect.height;
            }

            if (image.gameObject.activeSelf)
            {
                // Centers the image in the panel width minus 10; e.g. a width of 240 and an image
                // of 150 give an offset of 40.
                image.transform.localPosition = Vector3.down * nextItemY +
                                                Vector3.right * (PanelWidth - 10 - image.GetComponent<RectTransform>().sizeDelta.x) / 2;
                nextItemY += image.GetComponent<RectTransform>().rect.height;
            }

            if (code.gameObject.activeSelf)
            {
                code.transform.localPosition = Vector3.down * nextItemY;
                nextItemY += code.GetComponent<RectTransform>().rect.height;
            }

            if (comment.gameObject.activeSelf)
            {
                comment.transform.localPosition = Vector3.down * nextItemY;
                nextItemY += comment.GetComponent<RectTransform>().rect.height;
            }

            if (list.gameObject.activeSelf)
            {
                list.transform.localPosition = Vector3.down * nextItemY;
                nextItemY += list.GetComponent<RectTransform>().rect.height;
            }

            if (link.gameObject.activeSelf)
            {
                link.transform.localPosition = Vector3.down * nextItemY;
                nextItemY += link.GetComponent<RectTransform>().rect.height;
            }

            // Keeps a width the user resized to, but never below PanelWidth or above 500.
            panelX = Mathf.Clamp(panel.sizeDelta.x, PanelWidth, NOTE_MAX_WIDTH_SIZE);

            if (sideResizer != null)
            {
                sideResizer.minSize = PanelWidth;
            }

            // The scrolling content gets the full height plus 15 of bottom space, while the
            // panel's visible part is capped at 485 and then gets 38 added; e.g. 600 units of
            // parts give content of 615 and a panel of 523.
            content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(nextItemY + BOTTOM_SPACE, MIN_HEIGHT));
            panel.sizeDelta = new Vector2(panelX, Mathf.Max(Mathf.Min(nextItemY, NOTE_MAX_HEIGHT_SIZE), MIN_HEIGHT) + TOPBAR_AND_MARGINS);

            RefreshArrow();

            Canvas.ForceUpdateCanvases();
            // A pending thumbnail download holds ReadyForShooting back until the resize started by
            // OnThumbnailReceived.
            if (!_thumbnailRequested || _thumbnailRequested && _thumbnailRequestDone)
            {
                ReadyForShooting = true;
            }
        }

        #endregion

        #region Arrow

        /// <summary>
        /// Places the arrow on the border of the background rect, at the point nearest the note's
        /// anchor in the rect's local space, and sets its orientation from the edge it lies on.
        /// Does nothing while the arrow component is disabled.
        /// </summary>
        public void RefreshArrow()
        {
            if (!arrow.enabled)
                return;

            
            var ScreenInnerRectangle = _scrollViewElementRect.rect;

            // The anchor is this transform's position expressed in the background rect's local
            // coordinates.
            var objectCorrdinates = _scrollViewElementRect.transform.InverseTransformPoint(transform.position);

            Vector2 noteCoordinates = new Vector2(Mathf.Clamp(objectCorrdinates.x, ScreenInnerRectangle.min.x, ScreenInnerRectangle.max.x),
                Mathf.Clamp(objectCorrdinates.y, ScreenInnerRectangle.min.y, ScreenInnerRectangle.max.y));

            // check if point is on an edge
            if (Mathf.Abs(objectCorrdinates.x - noteCoordinates.x) < Mathf.Epsilon)
            {
                // Reached when x needed no clamping, that is when the anchor lies above, below or
                // inside the rect; x is kept but held noteBorder away from the corners.
                arrow.SetOrientation(true);
                // on x axis edge
                noteCoordinates.x = Mathf.Clamp(objectCorrdinates.x, ScreenInnerRectangle.min.x + arrow.noteBorder,
                    ScreenInnerRectangle.max.x - arrow.noteBorder);
            }
            else if (Mathf.Abs(objectCorrdinates.y - noteCoordinates.y) < Mathf.Epsilon)
            {
                arrow.SetOrientation(false);
                // on y axis edge
                noteCoordinates.y = Mathf.Clamp(objectCorrdinates.y, ScreenInnerRectangle.min.y + arrow.noteBorder,
                    ScreenInnerRectangle.max.y - arrow.noteBorder);
            }
            // point is outside of screen
            else
            {
                // Both overshoots are nonzero here, so the division is finite. When the x
                // overshoot is no larger than the y overshoot, the case is handled like
                // above/below; e.g. overshoots of 20 in x and 50 in y give 0.4, so x is clamped.
                if (Mathf.Abs((objectCorrdinates.x - noteCoordinates.x) / (objectCorrdinates.y - noteCoordinates.y)) <=
                    1)
                {
                    arrow.SetOrientation(true);
                    // on x axis edge
                    noteCoordinates.x = Mathf.Clamp(objectCorrdinates.x, ScreenInnerRectangle.min.x + arrow.noteBorder,
                        ScreenInnerRectangle.max.x - arrow.noteBorder);
                }
                else
                {
                    arrow.SetOrientation(false);
                    // on y axis edge
                    noteCoordinates.y = Mathf.Clamp(objectCorrdinates.y, ScreenInnerRectangle.min.y + arrow.noteBorder,
                        ScreenInnerRectangle.max.y - arrow.noteBorder);
                }
            }

            // Converts the point back to world space; the arrow's occlusion mirrors the note's
            // occlusion flag.
            arrow.transform.position = _scrollViewElementRect.transform.TransformPoint(noteCoordinates);
            arrow.isOccluded = pIsOccluded.Value;
        }

        #endregion

        #region Panel

        /// <summary>
        /// Also hides the arrow while minimized and forwards the state to the controller.
        /// </summary>
        private void OnMinimizedChanged(bool x)
        {
            minimized.gameObject.SetActive(x);
            enlarged.SetActive(!x);
            arrow.gameObject.SetActive(!x);
            m_controller.SetMiminized(x);
        }

        /// <summary>
        /// A deleted note can still be hidden through this event, but it is never shown again
        /// through it.
        /// </summary>
        private void OnVisibilityChanged(bool x)
        {
            if (!m_isDeleted || m_isDeleted && !x)
                SetVisibility(x);
        }

        /// <summary>
        /// While minimized, only the minimized button is toggled, and the panel and arrow stay as
        /// OnMinimizedChanged left them.
        /// </summary>
        public void SetVisibility(bool visible)
        {
            if (pIsMinimized.Value)
            {
                minimized.gameObject.SetActive(visible);
                return;
            }

            enlarged.SetActive(visible);
            arrow.gameObject.SetActive(visible);
        }

        #endregion

        #region Occlusion

        /// <summary>
        /// Occlusion only affects the arrow, which is hidden while minimized.
        /// </summary>
        private void OnOccludedChanged(bool x)
        {
            if (!pIsMinimized.Value)
            {
                Debug.Log("on occlusion changed " + pIsOccluded.Value);
                RefreshArrow();
            }
        }

        #endregion

        #region Image

        /// <summary>
        /// Uses the asset manager's texture for the id when one is held and sizes it at once;
        /// otherwise it requests the texture and finishes in OnThumbnailReceived. The flag is set
        /// first, so repeated model changes issue no second request.
        /// </summary>
        private void RequestThumbnail()
        {
            var tempModel = Controller.Model;
            _thumbnailRequested = true;

            _thumbnail = AssetManager.GetInstance().GetTexture(tempModel.ItemThumbnail?.Id)?.texture;

            if (_thumbnail == null)
            {
                AssetManager.GetInstance().RequestTexture(tempModel.ItemThumbnail, OnThumbnailReceived, false, false);
            }
            else
            {
                image.texture = _thumbnail;
                _thumbnailRequestDone = true;
                StartCoroutine(RefreshImageSize());
            }
        }

        /// <summary>
        /// On failure the error is logged and the image keeps its previous texture, but layout
        /// still runs and the request counts as done. The flag is set after the coroutine starts,
        /// but DoResize runs only after two end-of-frame waits, so it sees the flag.
        /// </summary>
        private void OnThumbnailReceived(Displayer.Resources.Texture2DResource thumbnailResource, string url)
        {
            if (thumbnailResource?.texture == null)
            {
                Logger.LogError("thumbnail not received from " + url);
            }
            else
            {
                _thumbnail = thumbnailResource.texture;
                image.texture = _thumbnail;
            }

            StartCoroutine(RefreshImageSize());

            _thumbnailRequestDone = true;
        }

        /// <summary>
        /// Falls back to a plain resize when there is no texture or the image is hidden. Otherwise
        /// it caps the longer side at 200, scales it, derives the other side from the aspect ratio
        /// and rounds both; e.g. 100x400 at Large gives a height of 200 and a width of 50.
        /// </summary>
        IEnumerator RefreshImageSize()
        {
            if (_thumbnail == null || !image.gameObject.activeSelf)
            {
                yield return Resize();
                yield break;
            }

            float scale = 0f;

            switch (Controller.Model.ThumbnailSize)
            {
                case Displayer.Note.Size.Large:
                    scale = IMAGE_LARGE;
                    break;
                case Displayer.Note.Size.Medium:
                    scale = IMAGE_MEDIUM;
                    break;
                case Displayer.Note.Size.Small:
                    scale = IMAGE_SMALL;
                    break;
            }

            RectTransform imageRect = image.GetComponent<RectTransform>();
            float ratio = _thumbnail.width * 1f / _thumbnail.height;

            if (ratio >= 1f)
            {
                float size = Mathf.Min(_thumbnail.width, IMAGE_MAX_SIZE) * scale;
                float nheight = size / ratio;
                imageRect.sizeDelta = new Vector2(Mathf.RoundToInt(size), Mathf.RoundToInt(nheight));
            }
            else
            {
                float size = Mathf.Min(_thumbnail.height, IMAGE_MAX_SIZE) * scale;
                float nwidth = size * ratio;
                imageRect.sizeDelta = new Vector2(Mathf.RoundToInt(nwidth), Mathf.RoundToInt(size));
            }

            yield return Resize();
        }

        #endregion
    }
}
