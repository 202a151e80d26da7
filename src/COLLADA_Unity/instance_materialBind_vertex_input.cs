namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public partial class instance_materialBind_vertex_input {
        
        private string semanticField;
        
        private string input_semanticField;
        
        private ulong input_setField;
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="NCName")]
        public string semantic {
            get {
                return this.semanticField;
            }
            set {
                this.semanticField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="NCName")]
        public string input_semantic {
            get {
                return this.input_semanticField;
            }
            set {
                this.input_semanticField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ulong input_set {
            get {
                return this.input_setField;
            }
            set {
                this.input_setField = value;
            }
        }
    }
}
