namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    public partial class visual_sceneEvaluate_scene {
        
        private visual_sceneEvaluate_sceneRender[] renderField;
        
        private string nameField;
        
        [System.Xml.Serialization.XmlElementAttribute("render")]
        public visual_sceneEvaluate_sceneRender[] render {
            get {
                return this.renderField;
            }
            set {
                this.renderField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="NCName")]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
}
