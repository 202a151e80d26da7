/*
 * Catalog entry built from an external id and a 3D model supplied by the caller, typed with the
 * shared Object3D item type name. Apart from id, model, type, the enabled flag, an empty folder
 * id, a zero size and white colors, all members start null, false or zero, so Stock here is 0.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace LORREDOR.Displayer.Items.Fake
{
    public class Model3DShootCatalogItem : ICatalogItem
    {
        /// <summary>
        /// The type name is read from the ItemTypes singleton when the object is built.
        /// ItemModel.GetItemType then reports this name with its first letter uppercased.
        /// </summary>
        public string Type { get; } = ItemTypes.GetInstance().Object3D.Name;
        public bool IsEnabled { get; } = true;
        public string FolderId { get; } = string.Empty;
        /// <summary>
        /// With a zero size, every axis fails the Mathf.Epsilon test in
        /// ItemModel.GetNodeLocalScale, so an item using this entry keeps the asset's own local
        /// scale.
        /// </summary>
        public Vector3 Size { get; set; } = Vector3.zero;
        public Color? Color { get; } = UnityEngine.Color.white;
        public Color? CustomColor { get; } = UnityEngine.Color.white;

        public Model3DShootCatalogItem(string externalId, IModel3D model3D)
        {
            Id = externalId;
            Model3D = model3D;
        }

        public string Id { get; }
        public string Name { get; }
        public string CreatorId { get; }
        public DateTime? CreationDate { get; }
        public DateTime? LastUpdateDate { get; }
        public IImageAsset Thumbnail { get; }
        public string Code1 { get; }
        public string Code3 { get; }
        public bool IsBlister { get; }
        public bool IsShelfTalker { get; }
        public bool IsPlanOrPoster { get; }
        public bool IsGlorifier { get; }
        public bool IsArchived { get; }
        public IModel3D Model3D { get; }
        public IImageAsset Texture { get; }
        public int Stock { get; }
        public string Zone { get; }
        public string Behaviour { get; }
        public List<string> MarketIdList { get; }
        public string CompositeSourceUrl { get; }
        public string CompositeSource { get; set; }
        public bool HasVariantInfo { get; }
        public bool ShouldRequestVariants { get; }
        public IVariantInfoLists VariantInfoLists { get; set; }
    }
}
