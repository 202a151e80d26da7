namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public enum gl_blend_type {
        
        ZERO,
        
        ONE,
        
        SRC_COLOR,
        
        ONE_MINUS_SRC_COLOR,
        
        DEST_COLOR,
        
        ONE_MINUS_DEST_COLOR,
        
        SRC_ALPHA,
        
        ONE_MINUS_SRC_ALPHA,
        
        DST_ALPHA,
        
        ONE_MINUS_DST_ALPHA,
        
        CONSTANT_COLOR,
        
        ONE_MINUS_CONSTANT_COLOR,
        
        CONSTANT_ALPHA,
        
        ONE_MINUS_CONSTANT_ALPHA,
        
        SRC_ALPHA_SATURATE,
    }
}
