namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public partial class fx_surface_common {
        
        private fx_surface_init_from_common[] init_fromField;
        
        private string formatField;
        
        private extra[] extraField;
        
        private fx_surface_type_enum typeField;
        
        [System.Xml.Serialization.XmlElementAttribute("init_from")]
        public fx_surface_init_from_common[] init_from {
            get {
                return this.init_fromField;
            }
            set {
                this.init_fromField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="token")]
        public string format {
            get {
                return this.formatField;
            }
            set {
                this.formatField = value;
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
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public fx_surface_type_enum type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
    }
}
