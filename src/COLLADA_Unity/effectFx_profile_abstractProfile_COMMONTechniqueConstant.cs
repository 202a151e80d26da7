namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public partial class effectFx_profile_abstractProfile_COMMONTechniqueConstant {
        
        private common_color_or_texture_type emissionField;
        
        private common_color_or_texture_type reflectiveField;
        
        public common_color_or_texture_type emission {
            get {
                return this.emissionField;
            }
            set {
                this.emissionField = value;
            }
        }
        
        public common_color_or_texture_type reflective {
            get {
                return this.reflectiveField;
            }
            set {
                this.reflectiveField = value;
            }
        }
    }
}
