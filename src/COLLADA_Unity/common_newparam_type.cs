namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public partial class common_newparam_type {
        
        private string semanticField;
        
        private object itemField;
        
        private ItemChoiceType2 itemElementNameField;
        
        private string sidField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="NCName")]
        public string semantic {
            get {
                return this.semanticField;
            }
            set {
                this.semanticField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("sampler2D", typeof(fx_sampler2D_common))]
        [System.Xml.Serialization.XmlElementAttribute("surface", typeof(fx_surface_common))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceType2 ItemElementName {
            get {
                return this.itemElementNameField;
            }
            set {
                this.itemElementNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="NCName")]
        public string sid {
            get {
                return this.sidField;
            }
            set {
                this.sidField = value;
            }
        }
    }
}
