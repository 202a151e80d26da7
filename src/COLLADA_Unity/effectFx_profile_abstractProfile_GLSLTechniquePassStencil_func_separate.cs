namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public partial class effectFx_profile_abstractProfile_GLSLTechniquePassStencil_func_separate {
        
        private effectFx_profile_abstractProfile_GLSLTechniquePassStencil_func_separateFront frontField;
        
        private effectFx_profile_abstractProfile_GLSLTechniquePassStencil_func_separateBack backField;
        
        private effectFx_profile_abstractProfile_GLSLTechniquePassStencil_func_separateRef refField;
        
        private effectFx_profile_abstractProfile_GLSLTechniquePassStencil_func_separateMask maskField;
        
        public effectFx_profile_abstractProfile_GLSLTechniquePassStencil_func_separateFront front {
            get {
                return this.frontField;
            }
            set {
                this.frontField = value;
            }
        }
        
        public effectFx_profile_abstractProfile_GLSLTechniquePassStencil_func_separateBack back {
            get {
                return this.backField;
            }
            set {
                this.backField = value;
            }
        }
        
        public effectFx_profile_abstractProfile_GLSLTechniquePassStencil_func_separateRef @ref {
            get {
                return this.refField;
            }
            set {
                this.refField = value;
            }
        }
        
        public effectFx_profile_abstractProfile_GLSLTechniquePassStencil_func_separateMask mask {
            get {
                return this.maskField;
            }
            set {
                this.maskField = value;
            }
        }
    }
}
