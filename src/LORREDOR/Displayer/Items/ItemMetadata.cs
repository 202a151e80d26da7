/*
 * Gives XmlSerializer the root "metadata" element that ItemSerializer fills with one item model
 * per call. The nested Metadata3D holds that model in a list so that XmlSerializer can write it
 * polymorphically inside a "model" element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using LORREDOR.Displayer.Items.Model;

namespace LORREDOR.Displayer.Items
{
    [XmlRoot("metadata")]
    public class ItemMetadata
    {
        public Metadata3D metadata3D = new Metadata3D();

        public class Metadata3D
        {
            /// <summary>
            /// Each XmlArrayItem registers a concrete model type, so XmlSerializer can write and
            /// read that subtype under its own element name. A model whose runtime type is not
            /// listed here cannot be serialized through this list.
            /// </summary>
            [XmlArray("model")]
            [XmlArrayItem(typeof(Composite3dItemModel))]
            [XmlArrayItem(typeof(ModeledPointOfSaleItemModel))]
            [XmlArrayItem(typeof(ModifiableItemModel))]
            [XmlArrayItem(typeof(DummyLibItemModel))]
            [XmlArrayItem(typeof(G2dItemModel))]
            [XmlArrayItem(typeof(MultiShapeItemModel))]
            [XmlArrayItem(typeof(AnimatedItemModel))]
            [XmlArrayItem(typeof(InternalItemModel))]
            [XmlArrayItem(typeof(ItemModel))]
            public List<ISerializableItem> models;

            [XmlIgnoreAttribute]
            public ISerializableItem Model
            {
                // Returns null when the list is null or empty; otherwise the first entry.
                get => models?.Count > 0 ? models[0] : null;
                // With exactly one entry, the setter replaces it. Otherwise the value is appended,
                // so on an empty list the first set adds the slot and later sets overwrite it.
                set
                {
                    if (models.Count == 1)
                        models[0] = value;
                    else
                        models.Add(value);
                }
            }

            public Metadata3D()
            {
                // Capacity 1 matches the single slot that Model uses.
                models = new List<ISerializableItem>(1); ;
            }
            
        }

        public ItemMetadata()
        {
        }
    }
}
