namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public partial class fx_clearcolor_common {
        
        private ulong indexField;
        
        private double[] valuesField;
        
        public fx_clearcolor_common() {
            this.indexField = ((ulong)(0m));
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(typeof(ulong), "0")]
        public ulong index {
            get {
                return this.indexField;
            }
            set {
                this.indexField = value;
            }
        }
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string _Text_ {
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
    }
}
