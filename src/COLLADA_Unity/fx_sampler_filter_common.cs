namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public enum fx_sampler_filter_common {
        
        NONE,
        
        NEAREST,
        
        LINEAR,
        
        NEAREST_MIPMAP_NEAREST,
        
        LINEAR_MIPMAP_NEAREST,
        
        NEAREST_MIPMAP_LINEAR,
        
        LINEAR_MIPMAP_LINEAR,
    }
}
