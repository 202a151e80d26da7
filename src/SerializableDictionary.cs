/*
 * Dictionary that XmlSerializer can write and read as a flat run of item elements, each with key
 * and type attributes and one value. WriteXml serializes each value on its own, drops the value's
 * root element and writes the remaining inner XML under item, tagging it with the value's type
 * name. ReadXml walks those item elements. It parses keys and plain values from text, and hands
 * complex values to a cached XmlSerializer rooted at item, chosen by looking the type attribute up
 * in a lazily built name-to-type map. Nested SerializableDictionary values carry no type attribute
 * and are read through their own ReadXml.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Microsoft.CSharp.RuntimeBinder;

public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
{
    public SerializableDictionary () { }

    /// <summary>
    /// Copies the given entries; a null dictionary throws from the base constructor.
    /// </summary>
    public SerializableDictionary ( IDictionary<TKey, TValue> dictionary ) : base ( dictionary ) { }

    /// <summary>
    /// Returns a new Dictionary with the same keys and the values typed as T. When TValue isn't
    /// assignable to T it logs and returns null; for example, a SerializableDictionary&lt;int,
    /// string&gt; casts to object values but not to int values.
    /// </summary>
    public Dictionary<TKey, T> CastValuesTo<T>()
    {
        if ( !typeof ( T ).IsAssignableFrom ( typeof ( TValue ) ) )
        {
            Logger.LogError ( "Cannot cast " + typeof ( TValue ) + " to " + typeof ( T ) );
            return null;
        }

        var dictionary = new Dictionary<TKey, T> ();

        foreach ( var item in this )
            // dynamic keyword waits until runtime to determine what this item is.
        {
            // Going through dynamic lets this assignment compile for any T; the assignability
            // check above is what makes each conversion succeed.
            dynamic val = item.Value;
            dictionary [ item.Key ] = val;
        }

        return dictionary;
    }

    #region IXmlSerializable Members

    /// <summary>
    /// Serializer cache keyed by value type. As a static of a generic class, each TKey/TValue
    /// pairing has its own cache, so a value type's serializer is built once per pairing.
    /// </summary>
    private static Dictionary<Type, XmlSerializer> s_serializers = new Dictionary<Type, XmlSerializer> ();

    /// <summary>
    /// No schema is supplied; IXmlSerializable implementations return null here.
    /// </summary>
    public System.Xml.Schema.XmlSchema GetSchema ()
    {
        return ( null );
    }

    /// <summary>
    /// Expects the reader on the dictionary's wrapper element and, after the loop, reads once more
    /// to move past the wrapper's end tag. An empty wrapper returns at once with no entries.
    /// </summary>
    public void ReadXml ( System.Xml.XmlReader reader )
    {
        var rootElementName = reader.Name;
        if ( reader.IsEmptyElement )
        {
            return;
        }

        // False means the last value's deserialization already moved the reader onto the next
        // node, so the next pass inspects that node instead of skipping it with Read.
        var readElement = true;
        // Due to an AIR serialization bug : array not "being read" forever
        // Let's count read loop, if we are over number of element don't check it.
        // And set read = true to leave it.
        var readLoop = 100000000;
        // The cap counts down and the loop also ends when it reaches zero, which the check after
        // the loop detects.
        while ( !reader.EOF && ( --readLoop > 0 ) )
        {
            if ( readElement )
            {
                reader.Read ();
            }
            else
            {
                readElement = true;
            }

            if ( reader.NodeType == XmlNodeType.Element )
            {
                // Retreive the Key attribute
                // NOTE : Key should be read first, don't go fancy screwing this logic
                if ( reader.Name == "item" )
                {
                    // A key of "3" with int keys parses to 3. A missing or empty key attribute
                    // falls back to default(TKey), for example 0, and is logged.
                    var keyString = reader.GetAttribute ( "key" );
                    var key      = default ( TKey );

                    // Parse key as natural type
                    if ( !string.IsNullOrEmpty ( keyString ) )
                    {
                        key = ( TKey )ParseFromString ( keyString, typeof ( TKey ) );
                    }
                    else
                    {
                        Logger.LogError ( "Unable to find \"key\" attribute! Using default " + key + " for type " + reader.GetAttribute ( "type" ) );
                    }

                    // COMPLEX TYPE
                    var valueTypeName = reader.GetAttribute ( "type" );
                    SerializableTypeInfo valueType = null;

                    // A value counts as complex only when type names something other than "array"
                    // or one of the exact simple names. For example, type="int" stays on the text
                    // path, while a VO class name is looked up by reflection.
                    if ( !string.IsNullOrEmpty ( valueTypeName ) && !valueTypeName.ToLower ().Equals ( "array" ) && !SimpleTypes.IsSimpleType ( valueTypeName ) )
                    {
                        valueType = GetSerializableTypeByName ( valueTypeName );

                        if ( valueType == null )
                        {
                            Logger.LogError ( "Unable to parse VO type : " + valueTypeName + "\n" );
                        }
                    }

                    var value = default ( TValue );
                    if ( valueType != null )
                        // This is a complex type
                    {
                        // Create a specific serializer for this type

                        try
                        {
                            XmlSerializer serializer = null;
                            if ( !s_serializers.TryGetValue ( valueType.type, out serializer ) )
                            {
                                // With root item, the serializer reads the whole item element as
                                // an instance of the named type, matching what WriteXml emits, and
                                // leaves the reader after it.
                                serializer = new XmlSerializer ( valueType.type, new XmlRootAttribute ( "item" ) );
                                s_serializers.Add ( valueType.type, serializer );
                            }

                            var desVal = serializer.Deserialize ( reader );

                            value = (TValue) desVal;
                            // A null result still leaves default(TValue) to be stored under the
                            // key below.
                            if ( value == null )
                            {
                                var innerXml = reader.ReadInnerXml ();
                                Logger.LogError ( "Error deserializing complex value type : " + valueType.type.Name + " xml string :\n" + innerXml + "\n" );
                            }
                        }
                        catch ( Exception e )
                        {
                            Logger.LogError ( "Exception deserializing complex value type : " + valueType.type.Name + "\nException : " + e + "\n" );
                        }

                        // Set whether or not deserialization succeeded, so the next pass starts
                        // from wherever the reader was left.
                        readElement = false;
                    }
                    else // This is a native type, use a string to parse its value
                    {
                        // An empty item such as <item key="3" type="int"/> adds nothing; the next
                        // pass reads past it.
                        if ( reader.IsEmptyElement )
                        {
                            Logger.LogError ( "SerializableDictionary<" + typeof ( TKey ).Name + ", " + typeof ( TValue ).Name + "> has empty element\n" );
                            continue;
                        }

                        // Nested dictionaries carry no type attribute, so they are recognised by
                        // TValue's own name and read through XmlSerializer, which calls their
                        // ReadXml.
                        if ( typeof ( TValue ).Name.StartsWith ( "SerializableDictionary" ) )
                        {
                            try
                            {
                                XmlSerializer serializer = null;
                                var tempType = typeof ( TValue );
                                if ( !s_serializers.TryGetValue ( tempType, out serializer ) )
                                {
                                    serializer = new XmlSerializer ( tempType, new XmlRootAttribute ( "item" ) );
                                    s_serializers.Add ( tempType, serializer );
                                }

                                var desVal = serializer.Deserialize ( reader );

                                value = (TValue) desVal;
                                if ( value == null )
                                {
                                    var innerXml = reader.ReadInnerXml ();
                                    Logger.LogError ( "Error deserializing complex value type : " + tempType.Name + " xml string :\n" + innerXml + "\n" );
                                }

                                // Cleared only on success; after an exception the next pass calls
                                // Read as usual.
                                readElement = false;
                            }
                            catch ( Exception e )
                            {
                                Logger.LogError ( "Exception deserializing complex value type : " + typeof ( TValue ).Name + "\nException : " + e + "\n" );
                            }
                        }
                        else
                        {
                            // For <item key="3" type="int">42</item> with int values, this reads
                            // "42", and the parse below maps 3 to 42.
                            var valueString = reader.ReadString ();

                            // If it's a natural type and string is "null" we don't add it to dictionary
                            if ( string.IsNullOrEmpty ( valueString ) || ( valueString.ToLower () == "null" ) )
                            {
                                continue;
                            }

                            value = (TValue) ParseFromString ( valueString, typeof ( TValue ) );
                        }
                    }

                    // Add node
                    if ( !ContainsKey ( key ) )
                    {
                        Add ( key, value );
                    }
                }
            }
            else if ( ( reader.NodeType == XmlNodeType.EndElement ) && ( reader.Name == rootElementName ) )
            {
                break;
            }
        }

        if ( readLoop == 0 )
        {
            Logger.LogCritical ( "SerializableDictionary XML reader safe exit triggered!\n" );
        }

        // Moves past the wrapper's end tag so the caller continues after this dictionary.
        reader.Read ();
    }

    /// <summary>
    /// Converts text to the requested primitive. Float and double use the invariant culture and
    /// allow thousands separators and exponents, so "1,000.5" gives 1000.5 and "1e3" gives 1000. A
    /// failed parse, or any other type, logs and returns null.
    /// </summary>
    private object ParseFromString ( string valueString, Type type )
    {
        try
        {
            if ( type == typeof ( string ) )
            {
                return valueString;
            }

            if ( type == typeof ( int ) )
            {
                return int.Parse ( valueString );
            }

            if ( type == typeof ( uint ) )
            {
                return uint.Parse ( valueString );
            }

            if ( type == typeof ( float ) )
            {
                return float.Parse ( valueString, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture );
            }

            if ( type == typeof ( double ) )
            {
                return double.Parse ( valueString, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture );
            }

            if ( type == typeof ( bool ) )
            {
                return bool.Parse ( valueString );
            }
        }
        catch ( Exception e )
        {
            Logger.LogError ( "Unable to parse value : " + valueString + " as : " + type.Name + "\nException :\n" + e.Message + "\n" );
            return null;
        }

        Logger.LogError ( "Unhandled type : " + type.Name + "\n" );
        return null;
    }

    /// <summary>
    /// Writes only the item elements; the wrapper around them comes from the caller's serializer.
    /// Every value must be non-null, since its runtime type is read.
    /// </summary>
    public void WriteXml ( System.Xml.XmlWriter writer )
    {
        StringWriter stringWriter = null;
        var          xmldoc        = new XmlDocument ();

        foreach ( var item in this )
        {
            TKey key   = item.Key;
            var  value = item.Value;

            writer.WriteStartElement ( "item" );

            // The runtime type, not TValue, decides the tag, so a derived VO value is tagged with
            // its own class name.
            var valueType = value.GetType ();

            // ONLY SAVE COMPLEX VALUE VO
            if ( !valueType.Name.StartsWith ( "SerializableDictionary" ) )
            {
                // A non-primitive value gets its short class name, which is the key
                // GetSerializableTypeByName looks up on read. Primitives map to the names
                // SimpleTypes accepts, so on read they take the text path.
                var typeString = valueType.Name;
                if ( valueType == typeof ( int ) )
                {
                    typeString = "int";
                }
                else if ( valueType == typeof ( string ) )
                {
                    typeString = "string";
                }
                else if ( valueType == typeof ( float ) )
                {
                    typeString = "float";
                }
                else if ( valueType == typeof ( double ) )
                {
                    typeString = "double";
                }
                else if ( valueType == typeof ( bool ) )
                {
                    typeString = "bool";
                }

                writer.WriteAttributeString ( "type", typeString );
            }

            // WRITE KEY ATTRIBUTE
            writer.WriteAttributeString ( "key", key.ToString () );

            // WRITE VALUE
            var serializer = new XmlSerializer ( value.GetType () );
            // For a value of 42 this yields an XML declaration followed by <int>42</int>. Its
            // inner XML, "42", becomes the item's content, giving <item type="int"
            // key="3">42</item>.
            stringWriter = new StringWriter ();
            serializer.Serialize ( stringWriter, value );
            // LOAD XML FROM STRING
            xmldoc.LoadXml ( stringWriter.ToString () );

            // GET INNER XML OF ROOT NODE
            // Second child as skipping xml declaration
            string innerXml = xmldoc.FirstChild.NextSibling.InnerXml;
            stringWriter.Close ();
            stringWriter.Dispose ();
            // WRITE NODE
            writer.WriteRaw ( innerXml );

            // CLOSE
            writer.WriteEndElement ();
        }
    }

    #endregion

    /// <summary>
    /// Type names that mark a value as plain text. Matching is exact and case-sensitive, so "Int"
    /// is not simple.
    /// </summary>
    private class SimpleTypes
    {
        public static string intType    = "int";
        public static string stringType = "string";
        public static string floatType  = "float";
        public static string doubleType = "double";
        public static string boolType   = "bool";
        public static string nullType   = "null";

        public static bool IsSimpleType ( string sType )
        {
            if ( ( sType.Equals ( intType ) ) || ( sType.Equals ( stringType ) ) || ( sType.Equals ( floatType ) ) || ( sType.Equals ( doubleType ) ) || ( sType.Equals ( boolType ) ) || sType.Equals ( nullType ) )
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Wraps a Type for the name map; ReadXml uses its type field to pick a serializer.
    /// </summary>
    public class SerializableTypeInfo
    {
        public Type type;
        public SerializableTypeInfo ( Type type )
        {
            this.type = type;
        }
    }

    /// <summary>
    /// Map from short class name to type, built on the first lookup. As a static of a generic
    /// class, each TKey/TValue pairing builds its own.
    /// </summary>
    private static Dictionary<string, SerializableTypeInfo> m_serializableTypesByName = null;

    public static SerializableTypeInfo GetSerializableTypeByName ( string serializableTypeName )
    {
        if ( m_serializableTypesByName == null )
            // Lazy definition : if only VO_SerializableDictionary<int, Turnover_Array_Data_VO> is use : don't build a list type of every VO.
        {
            m_serializableTypesByName = new Dictionary<string, SerializableTypeInfo> ();

            // the VOs are built into this same assembly (no separate "TypeDefinitions" assembly)
            var asm  = typeof ( SerializableTypeInfo ).Assembly;
            var types = asm.GetTypes ();
            // Types are keyed by short name, so two qualifying types sharing a name make Add
            // throw.
            foreach ( var type in types )
            {
                // Don't add compiler generated class
                // (and only the VOs: top-level global or LORREDOR.Displayer.VO types; other namespaces may reuse their names)
                if ( Attribute.GetCustomAttribute ( type, typeof ( System.Runtime.CompilerServices.CompilerGeneratedAttribute ) ) == null && ( type.Namespace == null || type.Namespace.StartsWith ( "LORREDOR.Displayer.VO" ) ) && !type.IsNested )
                {
                    m_serializableTypesByName.Add ( type.Name, new SerializableTypeInfo ( type ) );
                }
            }
        }

        SerializableTypeInfo serializableTypeInfo = null;
        // An unknown name logs and returns null; ReadXml then logs again and falls back to the
        // text path.
        if ( !m_serializableTypesByName.TryGetValue ( serializableTypeName, out serializableTypeInfo ) )
        {
            Logger.LogError ( "Unable to found serializable type : " + serializableTypeName + "\n" );
        }

        return serializableTypeInfo;
    }

    /// <summary>
    /// Keys each element by its index, so ["a", "b"] becomes {0: "a", 1: "b"}; a null list throws
    /// on Count.
    /// </summary>
    public static SerializableDictionary<int,TValue> ConvertListToSerializableDictionary ( List<TValue> list )
    {
        var VOMap = new SerializableDictionary<int, TValue> ();
        for ( var i = 0 ; i < list.Count ; ++i )
        {
            VOMap.Add ( i, list [ i ] );
        }
        return VOMap;
    }
}
