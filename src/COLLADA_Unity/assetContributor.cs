namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public partial class assetContributor {
        
        private string authorField;
        
        private string authoring_toolField;
        
        private string commentsField;
        
        private string copyrightField;
        
        private string source_dataField;
        
        public string author {
            get {
                return this.authorField;
            }
            set {
                this.authorField = value;
            }
        }
        
        public string authoring_tool {
            get {
                return this.authoring_toolField;
            }
            set {
                this.authoring_toolField = value;
            }
        }
        
        public string comments {
            get {
                return this.commentsField;
            }
            set {
                this.commentsField = value;
            }
        }
        
        public string copyright {
            get {
                return this.copyrightField;
            }
            set {
                this.copyrightField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string source_data {
            get {
                return this.source_dataField;
            }
            set {
                this.source_dataField = value;
            }
        }
    }
}
