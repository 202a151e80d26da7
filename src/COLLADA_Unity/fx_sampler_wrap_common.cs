namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public enum fx_sampler_wrap_common {
        
        NONE,
        
        WRAP,
        
        MIRROR,
        
        CLAMP,
        
        BORDER,
    }
}
