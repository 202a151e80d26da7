/*
 * Binds a Button carrying a Graphic to a ColorPropertyControl, so the graphic shows the current
 * color and follows later changes. When colorPicker is set, each click creates a picker from that
 * prefab through the factory, parents it to the main canvas, and writes the chosen color back.
 * Zenject supplies the factory through Init, which must run before the first click.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace LORREDOR.UI
{
    public class ColorBinder : BinderBase
    {
        public LORREDORColorPicker colorPicker;

        private Button _control;
        private Graphic _graphic;
        protected LORREDORColorPicker.Factory _colorPickerFactory;

        [Inject]
        [UsedImplicitly]
        private void Init(LORREDORColorPicker.Factory lorredorColorFactory)
        {
            _colorPickerFactory = lorredorColorFactory;
        }

		// Use this for initialization
        private void Start ()
        {
            _control = GetComponent<Button> ();
            _graphic = GetComponent<Graphic> ();
            isBound = Bind();
        }

        private bool Bind()
        {
            ColorPropertyControl pc = GetPropertyControl() as ColorPropertyControl;
            if(pc != null)
            {
                _graphic.color = pc.CurrentValue;
                pc.OnValueChanged += (x, y) =>
                {
                    // The comparison skips reassigning a color the graphic already shows.
                    if(_graphic.color != pc.CurrentValue)
                        _graphic.color = pc.CurrentValue;
                };

                if (colorPicker != null)
                {
                    _control.onClick.AddListener( () =>
                    {
                        var c = _colorPickerFactory.Create(colorPicker);
                        // Passing false keeps the picker's local position, rotation and scale
                        // under the canvas rather than its world placement.
                        c.transform.SetParent(UI.Interface.UIMainController.Instance.MainCanvas.transform,false);
                        c.OnColorSelected = x =>
                        {
                            pc.CurrentValue = x;
                            _graphic.color = pc.CurrentValue;
                        };
                    });
                }
                return true;
            }
            else
                return true;
        }

        public override void Unbind()
        {
            // The control is looked up again here rather than held in a field, then disposed.
            ColorPropertyControl pc = GetPropertyControl() as ColorPropertyControl;
            if (pc != null)
                pc.Dispose();
            _control.onClick.RemoveAllListeners();
        }
	}
}
