namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.collada.org/2005/11/COLLADASchema", IsNullable=false)]
    public partial class matrix {
        
        private string sidField;
        
        private double[] valuesField;
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="NCName")]
        public string sid {
            get {
                return this.sidField;
            }
            set {
                this.sidField = value;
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
