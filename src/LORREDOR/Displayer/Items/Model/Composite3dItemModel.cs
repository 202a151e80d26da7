/*
 * Adds a breakable flag to ItemModel, stored in metadata as an "isBreakable" attribute only when
 * it is false, and always reports that it is not visible in exports.
 */
using UnityEngine;
using System.Xml.Serialization;
using System;

namespace LORREDOR.Displayer.Items.Model
{
    [Serializable]
    public class Composite3dItemModel : ItemModel
    {
        [XmlIgnoreAttribute]
        public bool IsBreakable
        {
            get => m_isBreakable;
            set => m_isBreakable = value;
        }

        [XmlAttribute("isBreakable")]
        public string sIsBreakable
        {
            // Only the non-default value is written. When breakable is true, the getter returns
            // null and the attribute is omitted.
            get => m_isBreakable ? null : "false";
            // Boolean.TryParse accepts "true" or "false" in any letter case. Anything else,
            // including null, logs an error and falls back to true.
            set { if (!Boolean.TryParse(value, out m_isBreakable)) { Logger.LogError("Unable to parse isBreakable from string : " + value + "\n"); m_isBreakable = true; } }
        }

        bool m_isBreakable;

        public Composite3dItemModel() : base()
        {
            m_isBreakable = true;
        }

        public Composite3dItemModel(ItemModel model) : base(model)
        {
            m_isBreakable = true;
        }

        public Composite3dItemModel(Composite3dItemModel model) : base(model)
        {
            CopyFrom(model);
        }

        public void CopyFrom(Composite3dItemModel model)
        {
            m_isBreakable = model.m_isBreakable;
        }

        public override bool ShouldSerialize()
        {
            // A non-breakable composite forces its metadata so that the "false" attribute is
            // saved.
            return base.ShouldSerialize() || (!m_isBreakable);
        }

        /// <summary>
        /// ItemSerializer reads this property, so these items always carry
        /// visibleInExports="false".
        /// </summary>
        public override bool VisibleInExports => false;
    }
}
