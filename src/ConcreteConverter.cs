/*
 * Newtonsoft.Json converter that substitutes the concrete class when reading; writing serializes
 * the value unchanged.
 */
using System;
using Newtonsoft.Json;

// Reads a JSON value declared as TInterface into a TConcrete instance
public class ConcreteConverter<TInterface, TConcrete> : JsonConverter where TConcrete : TInterface
{
    public override bool CanConvert(Type objectType)
    {
        // Exact match only: derived types and TConcrete itself are not claimed.
        return objectType == typeof(TInterface);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        // existingValue is ignored, so nothing is populated in place.
        return serializer.Deserialize<TConcrete>(reader);
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        serializer.Serialize(writer, value);
    }
}
