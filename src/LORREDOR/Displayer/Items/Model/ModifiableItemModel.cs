/*
 * Item model that also holds an ordered stack of item modifiers, serialized as the modifierStack
 * XML array of modular or modeled point-of-sale modifiers. The list setter and AddModifier point
 * each modifier's Model back at this model, and RemoveModifier clears that link. A non-empty stack
 * alone is enough for the model to be serialized.
 */
using System.Collections.Generic;
using LORREDOR.Modifier;
using LORREDOR.Displayer.Modifier;
using UnityEngine;
using System.Xml.Serialization;

namespace LORREDOR.Displayer.Items.Model
{
    [System.Serializable]
    public class ModifiableItemModel : ItemModel
    {
        // Properties

        List<ItemModifier> m_modifiers;
        [XmlArray("modifierStack")]
        [XmlArrayItem(typeof(ModularItemModifier))]
        [XmlArrayItem(typeof(ModeledPointOfSaleModifier))]
        public List<ItemModifier> Modifiers
        {
            get { return m_modifiers; }
            // Assigning a list relinks every entry's Model to this model. A null list is stored
            // without error.
            set { m_modifiers = value; if (m_modifiers != null) { for (int i = 0; i < m_modifiers.Count; ++i) { m_modifiers[i].Model = this; } } }
        }

        // Methods

        public void AddModifier(ItemModifier modifier)
        {
            modifier.Model = this;
            m_modifiers.Add(modifier);
        }

        public void RemoveModifier(ItemModifier modifier)
        {
            // Removing a modifier that is not in the list does nothing and leaves its Model
            // untouched.
            if (m_modifiers.Contains(modifier))
            {
                m_modifiers.Remove(modifier);
                modifier.Model = null;
            }
        }

        // Constructor - Destructor

        public ModifiableItemModel(ItemModifier objectModifier)
        {
            m_modifiers = new List<ItemModifier>();
            if (objectModifier != null)
            {
                m_modifiers.Add(objectModifier);
            }
        }

        public ModifiableItemModel(ModifiableItemModel model)
            : base(model)
        {
            // The list is copied but the modifiers are not, so both models share the same modifier
            // objects, and their Model is not changed here.
            m_modifiers = new List<ItemModifier>(model.m_modifiers);
        }

        public ModifiableItemModel(ItemModel model)
            : base(model)
        {
            // Converting from a plain ItemModel starts with an empty modifier stack.
            m_modifiers = new List<ItemModifier>();
        }

        public ModifiableItemModel()
        {
            m_modifiers = new List<ItemModifier>();
        }

        public override bool ShouldSerialize()
        {
            return base.ShouldSerialize() || m_modifiers.Count > 0;
        }
    }
}
