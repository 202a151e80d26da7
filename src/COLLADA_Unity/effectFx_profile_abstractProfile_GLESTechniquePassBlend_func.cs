namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public partial class effectFx_profile_abstractProfile_GLESTechniquePassBlend_func {
        
        private effectFx_profile_abstractProfile_GLESTechniquePassBlend_funcSrc srcField;
        
        private effectFx_profile_abstractProfile_GLESTechniquePassBlend_funcDest destField;
        
        public effectFx_profile_abstractProfile_GLESTechniquePassBlend_funcSrc src {
            get {
                return this.srcField;
            }
            set {
                this.srcField = value;
            }
        }
        
        public effectFx_profile_abstractProfile_GLESTechniquePassBlend_funcDest dest {
            get {
                return this.destField;
            }
            set {
                this.destField = value;
            }
        }
    }
}
