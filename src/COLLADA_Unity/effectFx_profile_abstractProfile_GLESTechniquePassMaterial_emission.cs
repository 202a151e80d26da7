namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public partial class effectFx_profile_abstractProfile_GLESTechniquePassMaterial_emission {
        
        private double[] valuesField;
        
        private string paramField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string value {
            get {
                return COLLADA.ConvertFromDoubleArray(this.Values);
            }
            set {
                this.Values = COLLADA.ConvertDoubleArray(value);
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public double[] Values {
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
