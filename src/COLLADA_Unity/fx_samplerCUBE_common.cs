namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public partial class fx_samplerCUBE_common {
        
        private string sourceField;
        
        private fx_sampler_wrap_common wrap_sField;
        
        private fx_sampler_wrap_common wrap_tField;
        
        private fx_sampler_wrap_common wrap_pField;
        
        private fx_sampler_filter_common minfilterField;
        
        private fx_sampler_filter_common magfilterField;
        
        private extra[] extraField;
        
        public fx_samplerCUBE_common() {
            this.wrap_sField = fx_sampler_wrap_common.WRAP;
            this.wrap_tField = fx_sampler_wrap_common.WRAP;
            this.wrap_pField = fx_sampler_wrap_common.WRAP;
            this.minfilterField = fx_sampler_filter_common.NONE;
            this.magfilterField = fx_sampler_filter_common.NONE;
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="NCName")]
        public string source {
            get {
                return this.sourceField;
            }
            set {
                this.sourceField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(fx_sampler_wrap_common.WRAP)]
        public fx_sampler_wrap_common wrap_s {
            get {
                return this.wrap_sField;
            }
            set {
                this.wrap_sField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(fx_sampler_wrap_common.WRAP)]
        public fx_sampler_wrap_common wrap_t {
            get {
                return this.wrap_tField;
            }
            set {
                this.wrap_tField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(fx_sampler_wrap_common.WRAP)]
        public fx_sampler_wrap_common wrap_p {
            get {
                return this.wrap_pField;
            }
            set {
                this.wrap_pField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(fx_sampler_filter_common.NONE)]
        public fx_sampler_filter_common minfilter {
            get {
                return this.minfilterField;
            }
            set {
                this.minfilterField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(fx_sampler_filter_common.NONE)]
        public fx_sampler_filter_common magfilter {
            get {
                return this.magfilterField;
            }
            set {
                this.magfilterField = value;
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
