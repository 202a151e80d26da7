using System.Xml.Serialization;

namespace COLLADA_Unity {
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class effectFx_profile_abstractProfile_GLSLTechniquePassAlpha_func {
        
        private effectFx_profile_abstractProfile_GLSLTechniquePassAlpha_funcFunc funcField;
        
        private effectFx_profile_abstractProfile_GLSLTechniquePassAlpha_funcValue valueField;
        
        /// <remarks/>
        public effectFx_profile_abstractProfile_GLSLTechniquePassAlpha_funcFunc func {
            get {
                return this.funcField;
            }
            set {
                this.funcField = value;
            }
        }
        
        /// <remarks/>
        public effectFx_profile_abstractProfile_GLSLTechniquePassAlpha_funcValue value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
}
