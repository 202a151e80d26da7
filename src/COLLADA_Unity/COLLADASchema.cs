namespace COLLADA_Unity
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.collada.org/2005/11/COLLADASchema")]
    public enum gl_func_type
    {
        NEVER,

        LESS,

        LEQUAL,

        EQUAL,

        GREATER,

        NOTEQUAL,

        GEQUAL,

        ALWAYS,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.collada.org/2005/11/COLLADASchema")]
    public enum gles_texcombiner_operatorRGB_enums
    {
        REPLACE,

        MODULATE,

        ADD,

        ADD_SIGNED,

        INTERPOLATE,

        SUBTRACT,

        DOT3_RGB,

        DOT3_RGBA,
    }
}
