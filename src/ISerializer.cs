/*
 * Converts objects to strings and back; the two-type overloads build a concrete TConcrete and
 * return it typed as TInterface.
 */
using System.Collections.Generic;

public interface ISerializer
{
    string Serialize(object obj, bool ignoreNullValues = false, bool renewJsonSerializerSettings = true);

    T Deserialize<T>(string serialized);

    TInterface Deserialize<TInterface, TConcrete>(string serialized) where TConcrete : TInterface;

    List<T> DeserializeList<T>(string serialized);

    List<TInterface> DeserializeList<TInterface, TConcrete>(string serialized) where TConcrete : TInterface;
}
