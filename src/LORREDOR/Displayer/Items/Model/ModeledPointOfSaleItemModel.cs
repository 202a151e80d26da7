/*
 * Modifiable item model whose serialized type is always "ModeledPointOfSale" and whose external id
 * is always "-1". It reports itself valid without the lib entry check that ItemModel.IsValid
 * performs.
 */
using Newtonsoft.Json;
using UnityEngine;
using System.Xml.Serialization;
using LORREDOR.Displayer.Items.Fake;

namespace LORREDOR.Displayer.Items.Model
{
    [System.Serializable]
    public class ModeledPointOfSaleItemModel : ModifiableItemModel
    {
        public override string GetItemType()
        {
            return "ModeledPointOfSale";
        }

        public override string GetExternalId()
        {
            return "-1";
        }

        public override bool IsValid()
        {
            return true;
        }
    }
}
