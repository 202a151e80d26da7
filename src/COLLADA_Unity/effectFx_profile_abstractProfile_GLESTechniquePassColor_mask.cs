namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public partial class effectFx_profile_abstractProfile_GLESTechniquePassColor_mask {
        
        private bool[] valuesField;
        
        private string paramField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string value {
            get {
                return COLLADA.ConvertFromBoolArray(this.Values);
            }
            set {
                this.Values = COLLADA.ConvertBoolArray(value);
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool[] Values {
            get {
                return this.valuesField;
            }
            set {
                this.valuesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="NCName")]
        public string param {
            get {
                return this.paramField;
            }
            set {
                this.paramField = value;
            }
        }
    }
}
