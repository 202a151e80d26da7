namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public partial class effectFx_profile_abstractProfile_GLESTechniquePassStencil_func {
        
        private effectFx_profile_abstractProfile_GLESTechniquePassStencil_funcFunc funcField;
        
        private effectFx_profile_abstractProfile_GLESTechniquePassStencil_funcRef refField;
        
        private effectFx_profile_abstractProfile_GLESTechniquePassStencil_funcMask maskField;
        
        public effectFx_profile_abstractProfile_GLESTechniquePassStencil_funcFunc func {
            get {
                return this.funcField;
            }
            set {
                this.funcField = value;
            }
        }
        
        public effectFx_profile_abstractProfile_GLESTechniquePassStencil_funcRef @ref {
            get {
                return this.refField;
            }
            set {
                this.refField = value;
            }
        }
        
        public effectFx_profile_abstractProfile_GLESTechniquePassStencil_funcMask mask {
            get {
                return this.maskField;
            }
            set {
                this.maskField = value;
            }
        }
    }
}
