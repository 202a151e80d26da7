using System.Xml.Serialization;

namespace COLLADA_Unity {
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class effectFx_profile_abstractProfile_GLSLTechniquePassBlend_equation {
        
        private gl_blend_equation_type valueField;
        
        private string paramField;
        
        public effectFx_profile_abstractProfile_GLSLTechniquePassBlend_equation() {
            this.valueField = gl_blend_equation_type.FUNC_ADD;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(gl_blend_equation_type.FUNC_ADD)]
        public gl_blend_equation_type value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="NCName")]
        public string param {
            get {
                return this.paramField;
            }
            set {
                this.paramField = value;
            }
        }
    }
}
