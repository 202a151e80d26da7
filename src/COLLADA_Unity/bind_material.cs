namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.collada.org/2005/11/COLLADASchema", IsNullable=false)]
    public partial class bind_material {
        
        private instance_material[] technique_commonField;
        
        private extra[] extraField;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("instance_material", IsNullable=false)]
        public instance_material[] technique_common {
            get {
                return this.technique_commonField;
            }
            set {
                this.technique_commonField = value;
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
    }
}
