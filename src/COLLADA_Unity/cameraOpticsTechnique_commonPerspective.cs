namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public partial class cameraOpticsTechnique_commonPerspective {
        
        private TargetableFloat[] itemsField;
        
        private ItemsChoiceType1[] itemsElementNameField;
        
        private TargetableFloat znearField;
        
        private TargetableFloat zfarField;
        
        [System.Xml.Serialization.XmlElementAttribute("aspect_ratio", typeof(TargetableFloat))]
        [System.Xml.Serialization.XmlElementAttribute("xfov", typeof(TargetableFloat))]
        [System.Xml.Serialization.XmlElementAttribute("yfov", typeof(TargetableFloat))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemsElementName")]
        public TargetableFloat[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemsChoiceType1[] ItemsElementName {
            get {
                return this.itemsElementNameField;
            }
            set {
                this.itemsElementNameField = value;
            }
        }
        
        public TargetableFloat znear {
            get {
                return this.znearField;
            }
            set {
                this.znearField = value;
            }
        }
        
        public TargetableFloat zfar {
            get {
                return this.zfarField;
            }
            set {
                this.zfarField = value;
            }
        }
    }
}
