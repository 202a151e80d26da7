/*
 * Drives an HD rendering control panel by binding its UI to a scene RoveCamera and a
 * RoveDisplayer. Awake builds a Ctrl object around the preview's RectTransform and makes it the
 * binding target. Ctrl fills its property controllers from the camera's current settings and
 * subscribes handlers that write each later change back to the camera or the light grids. Each
 * frame, Update shows the displayer's render-time text and refits the preview to the screen's
 * aspect ratio. The capture and full-screen buttons forward to the displayer, which is looked up
 * lazily on first use.
 */
using UnityEngine;
using UnityEngine.UI;
using LORREDOR.UI.Interface;

namespace LORREDOR.UI
{
    public class RoveControlPanelContext : BindingContext
    {
        public RawImage preview;
        public Text renderTime;
	public Dropdown quality; // HD QUALITY

        /////////////////////////
        RectTransform _previewRect;
        Vector2 _previewSize;
        /// <summary>
        /// Holds the bindable properties for the panel; a RoveCamera must exist when it is
        /// constructed, since the constructor reads its settings immediately.
        /// </summary>
        public class Ctrl
        {
            RoveCamera cam;

            public Ctrl (RectTransform r)
            {
                cam = FindObjectOfType<RoveCamera>();

                // Values are seeded before any handler is attached, so filling the controls from
                // the camera does not write back to it or call RefreshSettings.
                exposure.Value    = cam.image_exposure;
                contrast.Value    = cam.image_contrast;
                saturation.Value  = cam.image_saturation;
                brightness.Value  = cam.image_brightness;
                                
                exposure.OnValueChanged += (x) =>   { cam.image_exposure = x;   cam.RefreshSettings(); };
                contrast.OnValueChanged += (x) =>   { cam.image_contrast = x;   cam.RefreshSettings(); };    
                saturation.OnValueChanged += (x) => { cam.image_saturation = x; cam.RefreshSettings(); };
                brightness.OnValueChanged += (x) => { cam.image_brightness = x; cam.RefreshSettings(); };

                // Seeded before its handler is attached, so existing LightGrid heights are not
                // changed until the user edits the value.
                lightHeight.Value = 2f;
                lightHeight.OnValueChanged += (x) =>
                {
                    // Applies only to grids present at the moment of the change; grids created
                    // later keep their own height.
                    foreach (LightGrid l in FindObjectsOfType<LightGrid>())
                        l.height = x;
                };
                
                // render to size options
                renderToPreview.OnValueChanged += (x) =>
                    {                        
                        // Ignores the toggle value and uses the preview rect's size at that
                        // moment, rounded; a 512.4 x 288.6 rect gives 512 x 289.
                        cam.customWidth  = Mathf.RoundToInt(r.rect.width);
                        cam.customHeight = Mathf.RoundToInt(r.rect.height);
                        
                        cam.rawImage = r.GetComponent<RawImage>();
                        cam.sizeSelector = RoveCamera.Size.ImageSize;
                    };
                    
                // Also ignores the toggle value; clearing rawImage stops output going into the
                // preview.
                renderToScreenSize.OnValueChanged += (x) =>
                    {
                        cam.rawImage = null;
                        cam.sizeSelector = RoveCamera.Size.ScreenSize;
                    };

                customSizeX.Value = 640;
                customSizeX.OnValueChanged += (x) => {
                    // Widths of 100 or less are ignored: 100 does nothing, 101 is applied. A valid
                    // width also switches the camera to custom size and routes output into the
                    // preview image.
                    if (x > 100)
                    {
                    cam.customWidth  = x;
                    cam.rawImage = r.GetComponent<RawImage>();
                    cam.sizeSelector = RoveCamera.Size.CustomSize;
                    }
                };
                
                customSizeY.Value = 480;
                customSizeY.OnValueChanged += (x) => 
                {
                    // Same threshold as the width: only heights above 100 take effect.
                    if (x > 100)
                    {
                        cam.customHeight = x;
                        cam.rawImage = r.GetComponent<RawImage>();
                        cam.sizeSelector = RoveCamera.Size.CustomSize;
                    }
                };
            }

            // COLOR CORRECTION
            public PropertyController<float>   exposure = new PropertyController<float>();
            public PropertyController<float>   contrast = new PropertyController<float>();
            public PropertyController<float>   saturation = new PropertyController<float>();
            public PropertyController<float>   brightness = new PropertyController<float>();
            public PropertyController<float>   lightHeight = new PropertyController<float>();

            public PropertyController<bool>    renderToPreview = new PropertyController<bool>();
            public PropertyController<bool>    renderToScreenSize = new PropertyController<bool>();
            public PropertyController<bool>    renderToCustomSize = new PropertyController<bool>();
            public PropertyController<int>     customSizeX = new PropertyController<int>();
            public PropertyController<int>     customSizeY = new PropertyController<int>();
        }

        /// <summary>
        /// Cached on first use; the lookup repeats on each access while no RoveDisplayer has been
        /// found.
        /// </summary>
        RoveDisplayer _rDisplayer;        
        protected RoveDisplayer RDisplayer
        {
            get
            {
                if (_rDisplayer == null)
                {
                    _rDisplayer = FindObjectOfType<RoveDisplayer>();
                }
                return _rDisplayer;
            }
        }

        void Awake()
        {
            // The original sizeDelta is captured once, so every later aspect fit starts from these
            // dimensions rather than compounding on the previous frame's result.
            _previewRect = preview.GetComponent<RectTransform>();
            _previewSize = _previewRect.sizeDelta;
            target       = new Ctrl(_previewRect);

            // Routes output into the preview; the displayer does this only if its camera already
            // exists.
            OnToggleFullScreen(false);
        }

        void Update()
        {
            // set render time
            renderTime.text = RDisplayer.RenderTime;
            
            // adjust size
            {
                // Multiplying by 1.0f forces float division. With a 400x300 preview (1.333) on a
                // 1920x1080 screen (1.778), the width stays 400 and the height becomes 400/1.778 =
                // 225.
                float screenAspect  = Screen.width / (Screen.height * 1.0f);
                float previewAspect = _previewSize.x / _previewSize.y;
                if (screenAspect != previewAspect)
                {
                    if (screenAspect > previewAspect)
                    {
                        Vector2 sz = new Vector2(_previewSize.x, _previewSize.x / screenAspect);
                        _previewRect.sizeDelta = sz;
                    }
                    else
                    {
                        // Narrower screens keep the height: on 1280x1024 (1.25) the same preview
                        // becomes 375x300.
                        Vector2 sz = new Vector2(_previewSize.y * screenAspect, _previewSize.y);
                        _previewRect.sizeDelta = sz;
                    }

                }
            }

        }

        public void OnToggleFullScreen(bool state)
        {
            // true passes null, so the camera stops drawing into the preview.
            RDisplayer.SetRenderToRawImage(state ? null : preview);
        }
        public void OnCapture()
        {
            // A render count of 0 with current-view-only saves a single screenshot of what is
            // currently rendered.
            RDisplayer.Capture(0, true);
        }
        public void OnCaptureAllViews()
        {
		// from HD QUALITY, extract number from "LEVEL: (#x RES)"
		string num = quality.options [quality.value].text;
		// For an option such as "HIGH: (64x RES)", the text after '(' is "64x RES)", the part
		// before the first space is "64x", and trimming 'x' leaves "64". The text must have a
		// space after the number, and int.Parse throws if what remains is not an integer.
		num = num.Substring(num.IndexOf('(') + 1);
		num = num.Substring (0, num.IndexOf (' ')).Trim ().TrimEnd ('x', 'X');
		int count = int.Parse(num);
		
		RDisplayer.Capture(count, false); // from HD QUALITY
        }
    }
}
