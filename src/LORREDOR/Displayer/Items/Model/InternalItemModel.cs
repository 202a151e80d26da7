/*
 * Models an item that is built from a named prefab rather than a catalog asset. The prefab name
 * and asset scale are exposed as XML attributes. Init stores both values and then builds a
 * LibEntry around a fake catalog item made from that scale, and the copy constructor reuses Init.
 * These items are always excluded from exports.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace LORREDOR.Displayer.Items.Model
{
    [Serializable]
    public class InternalItemModel : ItemModel
    {
        private string m_prefabName;
        private Vector3 m_assetScale = Vector3.one;

        [XmlAttribute("prefabName")]
        public string PrefabName
        {
            get => m_prefabName;
            set => m_prefabName = value;
        }

        [XmlIgnoreAttribute]
        public Vector3 AssetScale
        {
            get => m_assetScale;
            set => m_assetScale = value;
        }

        [XmlAttribute("assetScale")]
        public string sAssetScale
        {
            // The scale goes through VectorUtils in both directions so that a saved value reads
            // back into AssetScale.
            get => VectorUtils.VectorToString(AssetScale); 
            set => AssetScale = VectorUtils.ParseVector3(value);
        }
        /// <summary>
        /// ItemSerializer reads this property, so these items always carry
        /// visibleInExports="false".
        /// </summary>
        [XmlIgnoreAttribute]
        public override bool VisibleInExports => false;

        /// <summary>
        /// The parameterless constructor that XmlSerializer needs leaves the prefab name null, the
        /// scale at one and no lib entry. Init must be called afterwards to create the entry.
        /// </summary>
        public InternalItemModel()
        {
        }

        public InternalItemModel(InternalItemModel model) : base(model)
        {
            CopyFrom(model);
        }

        public void CopyFrom(InternalItemModel model)
        {
            Init(model.PrefabName, model.AssetScale);
        }

        /// <summary>
        /// The fields must be stored before InitLibEntry runs, because the fake catalog item is
        /// built from m_assetScale.
        /// </summary>
        public void Init(string prefabName, Vector3 scale)
        {
            m_prefabName = prefabName;
            m_assetScale = scale;
            InitLibEntry();
        }

        public void InitLibEntry()
        {
            // Each call replaces LibEntry with a new entry, so an entry made from an older scale
            // is dropped.
            var fakeInternalCatalogItem = new Fake.InternalCatalogItem(m_assetScale);
            LibEntry = new Resources.LibEntry(fakeInternalCatalogItem);
        }

        public override bool ShouldSerialize()
        {
            // Metadata is written when a prefab name is set or the scale is not one. Unity's
            // Vector3 inequality treats nearly equal vectors as equal, so a scale within tiny
            // rounding of one counts as one.
            if(m_prefabName != null || m_assetScale != Vector3.one || base.ShouldSerialize())
            {
                return true;
            }
            return false;
        }
    }
}
