namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public partial class instance_material {
        
        private instance_materialBind_vertex_input[] bind_vertex_inputField;
        
        private extra[] extraField;
        
        private string symbolField;
        
        private string targetField;
        
        private string sidField;
        
        private string nameField;
        
        public instance_material() {
        }
        
        public instance_material(string symbol, string target) {
            this.symbolField = symbol;
            this.targetField = target;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("bind_vertex_input")]
        public instance_materialBind_vertex_input[] bind_vertex_input {
            get {
                return this.bind_vertex_inputField;
            }
            set {
                this.bind_vertex_inputField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("extra")]
        public extra[] extra {
            get {
                return this.extraField;
            }
            set {
                this.extraField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="NCName")]
        public string symbol {
            get {
                return this.symbolField;
            }
            set {
                this.symbolField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
        public string target {
            get {
                return this.targetField;
            }
            set {
                this.targetField = value;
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
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="NCName")]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
}
