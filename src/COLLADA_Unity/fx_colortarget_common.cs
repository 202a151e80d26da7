namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public partial class fx_colortarget_common {
        
        private ulong indexField;
        
        private fx_surface_face_enum faceField;
        
        private ulong mipField;
        
        private ulong sliceField;
        
        private string valueField;
        
        public fx_colortarget_common() {
            this.indexField = ((ulong)(0m));
            this.faceField = fx_surface_face_enum.POSITIVE_X;
            this.mipField = ((ulong)(0m));
            this.sliceField = ((ulong)(0m));
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(typeof(ulong), "0")]
        public ulong index {
            get {
                return this.indexField;
            }
            set {
                this.indexField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(fx_surface_face_enum.POSITIVE_X)]
        public fx_surface_face_enum face {
            get {
                return this.faceField;
            }
            set {
                this.faceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(typeof(ulong), "0")]
        public ulong mip {
            get {
                return this.mipField;
            }
            set {
                this.mipField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(typeof(ulong), "0")]
        public ulong slice {
            get {
                return this.sliceField;
            }
            set {
                this.sliceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlTextAttribute(DataType="NCName")]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
}
