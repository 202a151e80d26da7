namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public partial class effectFx_profile_abstractProfile_GLSLTechniquePassColor_material {
        
        private effectFx_profile_abstractProfile_GLSLTechniquePassColor_materialFace faceField;
        
        private effectFx_profile_abstractProfile_GLSLTechniquePassColor_materialMode modeField;
        
        public effectFx_profile_abstractProfile_GLSLTechniquePassColor_materialFace face {
            get {
                return this.faceField;
            }
            set {
                this.faceField = value;
            }
        }
        
        public effectFx_profile_abstractProfile_GLSLTechniquePassColor_materialMode mode {
            get {
                return this.modeField;
            }
            set {
                this.modeField = value;
            }
        }
    }
}
