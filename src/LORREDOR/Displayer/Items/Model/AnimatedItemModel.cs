/*
 * Adds an animation index to ItemModel and exposes it to XmlSerializer as an optional "animIndex"
 * attribute, through a string property that wraps the integer field.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;

namespace LORREDOR.Displayer.Items.Model
{
    [Serializable]
    public class AnimatedItemModel : ItemModel
    {
        int m_animIndex;

        [XmlIgnoreAttribute]
        public int AnimIndex
        {
            get => m_animIndex;
            set => m_animIndex = value;
        }

        [XmlAttribute("animIndex")]
        public string sAnimIndex
        {
            // A negative index yields null, which XmlSerializer omits. For example, -1 writes no
            // attribute, and 3 writes animIndex="3".
            get => m_animIndex < 0 ? null : m_animIndex.ToString();
            // A null or empty value keeps the current index. Non-numeric text makes int.Parse
            // throw FormatException.
            set { if (!string.IsNullOrEmpty(value)) m_animIndex = int.Parse(value); }
        }

        public AnimatedItemModel() : base()
        {
            m_animIndex = 0;
        }

        public AnimatedItemModel(ItemModel model) : base(model)
        {
            m_animIndex = 0;
        }

        public AnimatedItemModel(AnimatedItemModel model) : base(model)
        {
            m_animIndex = model.m_animIndex;
        }

        public override bool ShouldSerialize()
        {
            // Any non-negative index forces metadata. With the default index 0, sAnimIndex is "0",
            // so ShouldSerialize returns true.
            return base.ShouldSerialize() || sAnimIndex != null;
        }

        public override Vector3 GetNodeLocalScale()
        {
            // Returns unit scale when the item is not scalable or has no asset transform;
            // otherwise it returns the asset's local scale.
            if (!m_item.IsScalable || m_item.AssetTransform == null)
            {
                return Vector3.one;
            }

            return m_item.AssetLocalScale;
        }
    }
}
