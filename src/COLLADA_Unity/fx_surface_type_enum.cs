namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    public enum fx_surface_type_enum {
        
        [System.Xml.Serialization.XmlEnumAttribute("UNTYPED")]
        UNTYPED,
        
        [System.Xml.Serialization.XmlEnumAttribute("1D")]
        Item1D,
        
        [System.Xml.Serialization.XmlEnumAttribute("2D")]
        Item2D,
        
        [System.Xml.Serialization.XmlEnumAttribute("3D")]
        Item3D,
        
        [System.Xml.Serialization.XmlEnumAttribute("CUBE")]
        CUBE,
        
        [System.Xml.Serialization.XmlEnumAttribute("DEPTH")]
        DEPTH,
        
        [System.Xml.Serialization.XmlEnumAttribute("RECT")]
        RECT,
    }
}
