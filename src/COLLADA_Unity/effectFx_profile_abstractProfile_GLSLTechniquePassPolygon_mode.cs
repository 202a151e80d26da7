namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public partial class effectFx_profile_abstractProfile_GLSLTechniquePassPolygon_mode {
        
        private effectFx_profile_abstractProfile_GLSLTechniquePassPolygon_modeFace faceField;
        
        private effectFx_profile_abstractProfile_GLSLTechniquePassPolygon_modeMode modeField;
        
        public effectFx_profile_abstractProfile_GLSLTechniquePassPolygon_modeFace face {
            get {
                return this.faceField;
            }
            set {
                this.faceField = value;
            }
        }
        
        public effectFx_profile_abstractProfile_GLSLTechniquePassPolygon_modeMode mode {
            get {
                return this.modeField;
            }
            set {
                this.modeField = value;
            }
        }
    }
}
