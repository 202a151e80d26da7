namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public partial class effectFx_profile_abstractProfile_GLSLTechniquePassStencil_op_separate {
        
        private effectFx_profile_abstractProfile_GLSLTechniquePassStencil_op_separateFace faceField;
        
        private effectFx_profile_abstractProfile_GLSLTechniquePassStencil_op_separateFail failField;
        
        private effectFx_profile_abstractProfile_GLSLTechniquePassStencil_op_separateZfail zfailField;
        
        private effectFx_profile_abstractProfile_GLSLTechniquePassStencil_op_separateZpass zpassField;
        
        public effectFx_profile_abstractProfile_GLSLTechniquePassStencil_op_separateFace face {
            get {
                return this.faceField;
            }
            set {
                this.faceField = value;
            }
        }
        
        public effectFx_profile_abstractProfile_GLSLTechniquePassStencil_op_separateFail fail {
            get {
                return this.failField;
            }
            set {
                this.failField = value;
            }
        }
        
        public effectFx_profile_abstractProfile_GLSLTechniquePassStencil_op_separateZfail zfail {
            get {
                return this.zfailField;
            }
            set {
                this.zfailField = value;
            }
        }
        
        public effectFx_profile_abstractProfile_GLSLTechniquePassStencil_op_separateZpass zpass {
            get {
                return this.zpassField;
            }
            set {
                this.zpassField = value;
            }
        }
    }
}
