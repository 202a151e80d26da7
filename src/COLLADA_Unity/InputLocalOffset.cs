namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public partial class InputLocalOffset {
        
        private ulong offsetField;
        
        private string semanticField;
        
        private string sourceField;
        
        private ulong setField;
        
        private bool setFieldSpecified;
        
        public InputLocalOffset() {
        }
        
        public InputLocalOffset(string semantic, string source, ulong offset, ulong set) {
            this.semanticField = semantic;
            this.sourceField = source;
            this.offsetField = offset;
            this.setField = set;
            this.setFieldSpecified = true;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ulong offset {
            get {
                return this.offsetField;
            }
            set {
                this.offsetField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="NMTOKEN")]
        public string semantic {
            get {
                return this.semanticField;
            }
            set {
                this.semanticField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string source {
            get {
                return this.sourceField;
            }
            set {
                this.sourceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ulong set {
            get {
                return this.setField;
            }
            set {
                this.setField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool setSpecified {
            get {
                return this.setFieldSpecified;
            }
            set {
                this.setFieldSpecified = value;
            }
        }
    }
}
