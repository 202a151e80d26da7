/*
 * Holds catalogue-facing details of an item model (external id, asset scale, shape, variant,
 * animation index, composite and modifier data) in properties that are all excluded from XML. The
 * constructor that takes an ItemModel copies the subtype-specific data from whichever known model
 * type it receives. The copy constructor takes over every field from another instance of this
 * type.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using System.Collections.Generic;
using LORREDOR.Modifier;

namespace LORREDOR.Displayer.Items.Model
{
    [Serializable]
    public class DummyLibItemModel : ItemModel
    {
        private string m_externalId;
        private Vector3 m_assetScale;
        private bool m_isCompositeRoot;
        private bool m_isCompositeBreakable;
        private bool m_isPOSWithOpening;
        private List<ItemModifier> m_modifiers;

        [XmlIgnoreAttribute]
        public string ExternalId
        {
            // Never returns null: an unset id reads as an empty string, while the constructors
            // start it at "-1".
            get => m_externalId != null ? m_externalId : string.Empty;
            set => m_externalId = value;
        }

        [XmlIgnoreAttribute]
        public Vector3 AssetScale
        {
            get => m_assetScale;
            set => m_assetScale = value;
        }

        [XmlIgnoreAttribute]
        public ShapeType Shape { get; set; }

        [XmlIgnoreAttribute]
        public string VariantId { get; set; }

        [XmlIgnoreAttribute]
        public int AnimIndex { get; set; }

        [XmlIgnoreAttribute]
        public bool IsKnownComposite3DItem { get => m_isCompositeRoot; set => m_isCompositeRoot = value; }

        [XmlIgnoreAttribute]
        public bool IsCompositeBreakable { get => m_isCompositeBreakable; set => m_isCompositeBreakable = value; }
        [XmlIgnoreAttribute]
        public bool IsPOSWithOpening { get => m_isPOSWithOpening; set => m_isPOSWithOpening = value; }

        [XmlIgnoreAttribute]
        public List<ItemModifier> Modifiers { get => m_modifiers; set => m_modifiers = value; }

        /// <summary>
        /// The id and the variant both start as the string "-1", and composites start as breakable.
        /// </summary>
        public DummyLibItemModel()
        {
            m_externalId = "-1";
            m_assetScale = Vector3.one;
            Shape = default(ShapeType);
            VariantId = "-1";
            AnimIndex = 0;
            m_isCompositeRoot = false;
            m_isCompositeBreakable = true;
            m_modifiers = null;
        }

        /// <summary>
        /// The modifier list is copied by reference, so both models share one list instance.
        /// </summary>
        public DummyLibItemModel(DummyLibItemModel model) : base(model)
        {
            m_externalId = model.m_externalId;
            m_assetScale = model.m_assetScale;
            Shape = model.Shape;
            VariantId = model.VariantId;
            AnimIndex = model.AnimIndex;
            m_isCompositeRoot = model.m_isCompositeRoot;
            m_isCompositeBreakable = model.m_isCompositeBreakable;
            m_isPOSWithOpening = model.m_isPOSWithOpening;
            m_modifiers = model.Modifiers;
        }

        public DummyLibItemModel(ItemModel model) : base(model)
        {
            m_externalId = "-1";
            m_assetScale = Vector3.one;
            Shape = default(ShapeType);
            VariantId = "-1";
            AnimIndex = 0;
            m_isCompositeRoot = false;
            m_isCompositeBreakable = true;
            m_modifiers = null;

            // Only one branch runs, so a model that matches several of these types takes the first
            // match.
            if (model is MultiShapeItemModel multiShapeItemModel)
            {
                Shape = multiShapeItemModel.Shape;
                // The variant id is looked up for the shape copied on the line above.
                VariantId = multiShapeItemModel.VariantIdByShape[Shape];
            }
            else if (model is ModifiableItemModel modifiableItemModel)
            {
                // The modifier list is shared by reference with the source model.
                m_modifiers = modifiableItemModel.Modifiers;
            }
            else if (model is Composite3dItemModel c3DItemModel)
            {
                // A composite source marks this model as a known composite root and carries over
                // its breakable flag.
                m_isCompositeBreakable = c3DItemModel.IsBreakable;
                m_isCompositeRoot = true;
            }
            else if (model is AnimatedItemModel animModel)
            {
                AnimIndex = animModel.AnimIndex;
            }
        }
    }
}
