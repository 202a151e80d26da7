namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public partial class COLLADAScene {
        
        private InstanceWithExtra instance_visual_sceneField;
        
        private extra[] extraField;
        
        public InstanceWithExtra instance_visual_scene {
            get {
                return this.instance_visual_sceneField;
            }
            set {
                this.instance_visual_sceneField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("extra")]
        public extra[] extra {
            get {
                return this.extraField;
            }
            set {
                this.extraField = value;
            }
        }
    }
}
