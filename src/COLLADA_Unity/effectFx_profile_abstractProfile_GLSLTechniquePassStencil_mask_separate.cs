namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public partial class effectFx_profile_abstractProfile_GLSLTechniquePassStencil_mask_separate {
        
        private effectFx_profile_abstractProfile_GLSLTechniquePassStencil_mask_separateFace faceField;
        
        private effectFx_profile_abstractProfile_GLSLTechniquePassStencil_mask_separateMask maskField;
        
        public effectFx_profile_abstractProfile_GLSLTechniquePassStencil_mask_separateFace face {
            get {
                return this.faceField;
            }
            set {
                this.faceField = value;
            }
        }
        
        public effectFx_profile_abstractProfile_GLSLTechniquePassStencil_mask_separateMask mask {
            get {
                return this.maskField;
            }
            set {
                this.maskField = value;
            }
        }
    }
}
