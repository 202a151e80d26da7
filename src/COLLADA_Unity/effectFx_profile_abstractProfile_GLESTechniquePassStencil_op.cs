namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public partial class effectFx_profile_abstractProfile_GLESTechniquePassStencil_op {
        
        private effectFx_profile_abstractProfile_GLESTechniquePassStencil_opFail failField;
        
        private effectFx_profile_abstractProfile_GLESTechniquePassStencil_opZfail zfailField;
        
        private effectFx_profile_abstractProfile_GLESTechniquePassStencil_opZpass zpassField;
        
        public effectFx_profile_abstractProfile_GLESTechniquePassStencil_opFail fail {
            get {
                return this.failField;
            }
            set {
                this.failField = value;
            }
        }
        
        public effectFx_profile_abstractProfile_GLESTechniquePassStencil_opZfail zfail {
            get {
                return this.zfailField;
            }
            set {
                this.zfailField = value;
            }
        }
        
        public effectFx_profile_abstractProfile_GLESTechniquePassStencil_opZpass zpass {
            get {
                return this.zpassField;
            }
            set {
                this.zpassField = value;
            }
        }
    }
}
