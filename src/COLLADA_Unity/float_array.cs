namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.collada.org/2005/11/COLLADASchema", IsNullable=false)]
    public partial class float_array {
        
        private double[] valuesField;
        
        private string idField;
        
        private string nameField;
        
        private ulong countField;
        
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
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="ID")]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="NCName")]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ulong count {
            get {
                return this.countField;
            }
            set {
                this.countField = value;
            }
        }
    }
}
