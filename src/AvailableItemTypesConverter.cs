/*
 * Turns a JSON object keyed by item type name into an instance whose List holds only the keys
 * marked creatable. ReadJson creates the target type by reflection, finds its writable List
 * property, then walks the object's top-level properties. Writing falls back to the serializer's
 * default handling because CanWrite is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class AvailableItemTypesConverter : JsonConverter
{
    public override bool CanWrite => false;

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotImplementedException();

    public override bool CanConvert(Type objectType) => objectType.GetTypeInfo().IsClass;

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        object availableItemTypesInstance = Activator.CreateInstance(objectType);
        // DeclaredProperties only sees properties declared on objectType itself, so an inherited
        // List is not found and leads to the exception below.
        PropertyInfo propertyInfo = objectType.GetTypeInfo().DeclaredProperties.ToList().FirstOrDefault(pi => pi.CanWrite && pi.Name == "List");
        if (propertyInfo == null)
            throw new JsonException("AvailableItemTypes class should contain a writable property named List");
        var availableItemTypes = new List<string>();
        JObject jobject = JObject.Load(reader);
        foreach (JProperty property in jobject.Properties())
        {
            JToken token = property.Value;
            if (token.Type == JTokenType.Object)
            {
                JProperty isAllowedForCreationProperty = ((JObject)token).Property("isAllowedForCreation");
                // Example: {"a":{"isAllowedForCreation":true},"b":{},"c":1} yields ["a"], because
                // b lacks the flag and c is not an object.
                if (isAllowedForCreationProperty?.Value.ToObject<bool>() == true && !availableItemTypes.Contains(property.Name))
                    availableItemTypes.Add(property.Name);
            }
        }

        propertyInfo.SetValue(availableItemTypesInstance, availableItemTypes);
        return availableItemTypesInstance;
    }
}
