/*
 * Item model that tracks a current shape and a variant id for each shape, written as the shape and
 * variantIndex XML attributes. SetVariant changes the shape and that shape's variant together.
 * Reading variantIndex from XML copies one id into every shape. Constructors start at Laid with
 * every id set to "-1", except the copy constructor, which copies the shape and the whole map.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace LORREDOR.Displayer.Items.Model
{
    [Serializable]
    public class MultiShapeItemModel : ItemModel
    {
        private enum ShapeState
        {
            OnShelf,
            OnHanger,
            OnModel,
        }

        [XmlIgnore]
        public ShapeType Shape { get; private set; } = ShapeType.Laid;

        public void SetVariant(ShapeType shape, string variantId) {
            // A null or empty id is refused with a warning, and neither the shape nor the map
            // changes.
            if (string.IsNullOrEmpty(variantId)) {
                Logger.LogWarning($"Cannot set an empty variant id for shape {shape.ToString()}. Keeping the previous shape and variant id instead.");
                return;
            }
            Shape = shape;
            VariantIdByShape[shape] = variantId;
        }

        [XmlAttribute("shape")]
        public string sShape {
            get {
                // Laid is left out. Hanging is written as "OnHanger" and any other shape as
                // "OnModel", using the names of the private ShapeState enum rather than ShapeType.
                return Shape == ShapeType.Laid ? null : (Shape == ShapeType.Hanging ? ShapeState.OnHanger.ToString() : ShapeState.OnModel.ToString());
            }
            set {
                if (!string.IsNullOrEmpty(value)) {
                    // The text is parsed as a ShapeState and its numeric value is cast to
                    // ShapeType, so reading it back depends on the order of both enums: OnShelf is
                    // 0, OnHanger 1 and OnModel 2.
                    Shape = (ShapeType) Enum.Parse(typeof(ShapeState), value);
                }
            }
        }

        [XmlAttribute("variantIndex")] public string sVariantId {
            // Only the current shape's id is written. The constructor default "-1" is not empty,
            // so it is written as well.
            get { return string.IsNullOrEmpty(VariantIdByShape[Shape]) ? null : VariantIdByShape[Shape]; }
            set { InitVariantIds(value); }
        }

        private void InitVariantIds(string variantId) {
            foreach (ShapeType shape in (ShapeType[])Enum.GetValues(typeof(ShapeType))) {
                // Every ShapeType value gets the same id, so after loading, all shapes share one
                // variant until SetVariant changes one of them.
                VariantIdByShape[shape] = variantId;
            }
        }
        
        /// <summary>
        /// The initializer runs before any constructor body, so the map already exists when
        /// InitVariantIds fills it.
        /// </summary>
        [XmlIgnore]
        public Dictionary<ShapeType, string> VariantIdByShape { get; private set; } = new Dictionary<ShapeType, string>();

        public MultiShapeItemModel()
        {
            Shape = ShapeType.Laid;
            InitVariantIds("-1");
        }

        public MultiShapeItemModel(ItemModel model)
            : base(model)
        {
            Shape = ShapeType.Laid;
            InitVariantIds("-1");
        }

        public MultiShapeItemModel(MultiShapeItemModel model) : base(model)
        {
            Shape = model.Shape;
            // The map is copied into a new dictionary, so later SetVariant calls on either model
            // do not affect the other.
            VariantIdByShape = new Dictionary<ShapeType, string>(model.VariantIdByShape);
        }

        public override bool ShouldSerialize()
        {
            return base.ShouldSerialize() || sShape != null || sVariantId != null;
        }
    }
}
