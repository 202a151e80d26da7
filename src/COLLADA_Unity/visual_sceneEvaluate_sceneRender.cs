namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public partial class visual_sceneEvaluate_sceneRender {
        
        private string[] layerField;
        
        private instance_effect instance_effectField;
        
        private string camera_nodeField;
        
        [System.Xml.Serialization.XmlElementAttribute("layer", DataType="NCName")]
        public string[] layer {
            get {
                return this.layerField;
            }
            set {
                this.layerField = value;
            }
        }
        
        public instance_effect instance_effect {
            get {
                return this.instance_effectField;
            }
            set {
                this.instance_effectField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
        public string camera_node {
            get {
                return this.camera_nodeField;
            }
            set {
                this.camera_nodeField = value;
            }
        }
    }
}
