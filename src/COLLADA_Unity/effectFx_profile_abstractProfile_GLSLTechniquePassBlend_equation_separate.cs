namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public partial class effectFx_profile_abstractProfile_GLSLTechniquePassBlend_equation_separate {
        
        private effectFx_profile_abstractProfile_GLSLTechniquePassBlend_equation_separateRgb rgbField;
        
        private effectFx_profile_abstractProfile_GLSLTechniquePassBlend_equation_separateAlpha alphaField;
        
        public effectFx_profile_abstractProfile_GLSLTechniquePassBlend_equation_separateRgb rgb {
            get {
                return this.rgbField;
            }
            set {
                this.rgbField = value;
            }
        }
        
        public effectFx_profile_abstractProfile_GLSLTechniquePassBlend_equation_separateAlpha alpha {
            get {
                return this.alphaField;
            }
            set {
                this.alphaField = value;
            }
        }
    }
}
