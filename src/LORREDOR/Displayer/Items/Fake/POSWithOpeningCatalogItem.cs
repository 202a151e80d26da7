/*
 * Catalog entry for a composite 3D object known only by an external id. Its name and both codes
 * are empty strings rather than null, its folder is "0" and its size is zero. The type is the
 * CompositeObject3D name from ItemTypes, and the remaining members start null, false or zero.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace LORREDOR.Displayer.Items.Fake
{
    public class POSWithOpeningCatalogItem : ICatalogItem
    {
        public POSWithOpeningCatalogItem(string externalId)
        {
            // The external id is the only constructor input, so Model3D and Texture stay null.
            Id = externalId;
        }


        public string Name { get; } = string.Empty;
        /// <summary>
        /// ItemModel.IsValid rejects a lib entry whose catalog type is null or empty, so this name
        /// must be non-empty for the item to validate.
        /// </summary>
        public string Type { get; } = ItemTypes.GetInstance().CompositeObject3D.Name;
        public string Code1 { get; } = string.Empty;
        public string Code3 { get; } = string.Empty;
        public bool IsEnabled { get; } = true;
        public string FolderId { get; } = "0";
        public Vector3 Size { get; set; } = Vector3.zero;
        public Color? Color { get; } = UnityEngine.Color.white;
        public Color? CustomColor { get; } = UnityEngine.Color.white;
        public string Id { get; }
        public string CreatorId { get; }
        public DateTime? CreationDate { get; }
        public DateTime? LastUpdateDate { get; }
        public IImageAsset Thumbnail { get; }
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
