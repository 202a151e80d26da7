namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public enum fx_surface_face_enum {
        
        POSITIVE_X,
        
        NEGATIVE_X,
        
        POSITIVE_Y,
        
        NEGATIVE_Y,
        
        POSITIVE_Z,
        
        NEGATIVE_Z,
    }
}
