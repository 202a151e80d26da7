namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public partial class effectFx_profile_abstractProfile_GLSLTechniquePassShader {
        
        private fx_annotate_common[] annotateField;
        
        private effectFx_profile_abstractProfile_GLSLTechniquePassShaderName nameField;
        
        private glsl_pipeline_stage stageField;
        
        private bool stageFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute("annotate")]
        public fx_annotate_common[] annotate {
            get {
                return this.annotateField;
            }
            set {
                this.annotateField = value;
            }
        }
        
        public effectFx_profile_abstractProfile_GLSLTechniquePassShaderName name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public glsl_pipeline_stage stage {
            get {
                return this.stageField;
            }
            set {
                this.stageField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool stageSpecified {
            get {
                return this.stageFieldSpecified;
            }
            set {
                this.stageFieldSpecified = value;
            }
        }
    }
}
