namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.collada.org/2005/11/COLLADASchema", IsNullable=false)]
    public partial class asset {
        
        private assetContributor[] contributorField;
        
        private System.DateTime createdField;
        
        private System.DateTime modifiedField;
        
        private assetUnit unitField;
        
        private UpAxisType up_axisField;
        
        public asset() {
            this.up_axisField = UpAxisType.Y_UP;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("contributor")]
        public assetContributor[] contributor {
            get {
                return this.contributorField;
            }
            set {
                this.contributorField = value;
            }
        }
        
        public System.DateTime created {
            get {
                return this.createdField;
            }
            set {
                this.createdField = value;
            }
        }
        
        public System.DateTime modified {
            get {
                return this.modifiedField;
            }
            set {
                this.modifiedField = value;
            }
        }
        
        public assetUnit unit {
            get {
                return this.unitField;
            }
            set {
                this.unitField = value;
            }
        }
        
        public UpAxisType up_axis {
            get {
                return this.up_axisField;
            }
            set {
                this.up_axisField = value;
            }
        }
    }
}
