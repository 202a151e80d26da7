/*
 * Models a 2D guideline item. It keeps its own external id, index, import and download flags,
 * mapping data, bay index and asset scale, and overrides the id, index, type and validity getters
 * that ItemSerializer reads. Of these, only the bay index reaches the XML metadata, as an optional
 * "bayIndex" attribute. The element name comes from the catalog type when a lib entry exists, with
 * "Guideline" as the fallback.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace LORREDOR.Displayer.Items.Model
{
    [Serializable]
    public class G2dItemModel : ItemModel
    {
        string m_externalId;
        string m_index;
        bool m_importMode;
        bool m_forceDownload;
        bool m_saveInSceneDocument;
        G2dMappingItem m_mappingItem;
        bool m_mappingMode;
        int m_bayIndex;
        Vector3 m_assetScale;

        [XmlIgnoreAttribute]
        public string ExternalId
        {
            get => m_externalId;
            set => m_externalId = value;
        }

        [XmlIgnoreAttribute]
        public string Index
        {
            get => m_index;
            set => m_index = value;
        }

        [XmlIgnoreAttribute]
        public bool ImportMode
        {
            get => m_importMode;
            set => m_importMode = value;
        }

        [XmlIgnoreAttribute]
        public bool ForceDownload
        {
            get => m_forceDownload;
            set => m_forceDownload = value;
        }

        [XmlIgnoreAttribute]
        public bool SaveInSceneDocument
        {
            get => m_saveInSceneDocument;
            set => m_saveInSceneDocument = value;
        }

        [XmlIgnoreAttribute]
        public G2dMappingItem MappingItem
        {
            get => m_mappingItem;
            // Any assignment switches import mode on. Mapping mode is switched on only when the
            // new item has mapping infos, and it is never switched off here, so assigning null or
            // an item without infos leaves the earlier mapping mode as it was.
            set
            {
                m_mappingItem = value;
                m_importMode = true;
                if (m_mappingItem != null && m_mappingItem.HasMappingInfos)
                {
                    m_mappingMode = true;
                }
            }
        }

        /// <summary>
        /// Read-only; it changes only through the MappingItem setter.
        /// </summary>
        [XmlIgnoreAttribute]
        public bool MappingMode { get => m_mappingMode; }

        [XmlIgnoreAttribute]
        public int BayIndex
        {
            get => m_bayIndex;
            set => m_bayIndex = value;
        }

        [XmlAttribute("bayIndex")]
        public string sBayIndex
        {
            // The default -1 yields null, so no bayIndex attribute is written until a bay is set.
            get => m_bayIndex < 0 ? null : m_bayIndex.ToString();
            // Parsing failures, including a null value, are logged and store -1. For example, "2"
            // becomes 2, while "abc" becomes -1.
            set { if (!Int32.TryParse(value, out m_bayIndex)) { Logger.LogError("Unable to parse bay index from string : " + value + "\n"); m_bayIndex = -1; } }
        }

        [XmlIgnoreAttribute]
        public Vector3 AssetScale 
        { 
            get => m_assetScale;
            set => m_assetScale = value; 
        }

        /// <summary>
        /// m_index is not assigned here, so Index and GetIndex return null until it is set.
        /// </summary>
        public G2dItemModel() : base()
        {
            m_externalId = null;
            m_importMode = false;
            m_forceDownload = false;
            m_saveInSceneDocument = true;
            m_mappingItem = null;
            m_mappingMode = false;
            m_bayIndex = -1;
            m_assetScale = Vector3.one;
        }

        /// <summary>
        /// The conversion keeps only the base model data; all state specific to this type goes back
        /// to its defaults.
        /// </summary>
        public G2dItemModel(ItemModel model) : base(model)
        {
            m_externalId = null;
            m_importMode = false;
            m_forceDownload = false;
            m_saveInSceneDocument = true;
            m_mappingItem = null;
            m_mappingMode = false;
            m_bayIndex = -1;
            m_assetScale = Vector3.one;
        }

        /// <summary>
        /// The mapping item is copied by reference, so both models share one instance.
        /// </summary>
        public G2dItemModel(G2dItemModel model) : base(model)
        {
            m_externalId = model.m_externalId;
            m_index = model.m_index;
            m_importMode = model.m_importMode;
            m_forceDownload = model.m_forceDownload;
            m_saveInSceneDocument = model.m_saveInSceneDocument;
            m_mappingItem = model.m_mappingItem;
            m_mappingMode = model.m_mappingMode;
            m_bayIndex = model.m_bayIndex;
            m_assetScale = model.m_assetScale;
        }

        public override string GetExternalId()
        {
            // Returns the stored id unchanged, which is null after either non-copying constructor.
            return m_externalId;
        }

        public override string GetItemType()
        {
            // Capitalises the first letter of the catalog type to name the XML element. For
            // example, a type of "shelf" gives "Shelf", and a missing lib entry or empty type
            // gives "Guideline".
            if (m_libEntry != null && !string.IsNullOrEmpty(m_libEntry.CatalogItem.Type))
            {
                return char.ToUpper(m_libEntry.CatalogItem.Type[0]) + m_libEntry.CatalogItem.Type.Substring(1);
            }

            return "Guideline";
        }

        public override bool IsValid()
        {
            // Always valid, so whether metadata is written depends only on ShouldSerialize.
            return true;
        }

        public override bool ShouldSerialize()
        {
            // A bay index of zero or more forces metadata so that bayIndex is saved.
            return base.ShouldSerialize() || m_bayIndex >= 0;
        }

        public override string GetIndex()
        {
            return Index;
        }
    }
}
