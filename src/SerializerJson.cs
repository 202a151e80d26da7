/*
 * Serialize picks a cached settings object by its null handling, and by default builds a fresh one
 * on each call. The Deserialize methods parse straight through JsonConvert, and the interface
 * forms have Json.NET build concrete types.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

// ISerializer handing on to Newtonsoft.Json
public class SerializerJson : ISerializer
{
    // Settings kept between calls, one per null value handling; index 1 ignores null values
    private readonly JsonSerializerSettings[] _settings = new JsonSerializerSettings[2];

    public string Serialize(object obj, bool ignoreNullValues = false, bool renewJsonSerializerSettings = true)
    {
        int index = ignoreNullValues ? 1 : 0;
        JsonSerializerSettings settings = _settings[index];
        // With renewJsonSerializerSettings false, the settings stored by an earlier call with the
        // same ignoreNullValues are reused. The first such call still builds them, since each slot
        // starts null.
        if (renewJsonSerializerSettings || settings == null)
        {
            settings = new JsonSerializerSettings
            {
                NullValueHandling = ignoreNullValues ? NullValueHandling.Ignore : NullValueHandling.Include
            };
            _settings[index] = settings;
        }

        return JsonConvert.SerializeObject(obj, settings);
    }

    public T Deserialize<T>(string serialized)
    {
        return JsonConvert.DeserializeObject<T>(serialized);
    }

    public TInterface Deserialize<TInterface, TConcrete>(string serialized) where TConcrete : TInterface
    {
        // Json.NET builds a TConcrete, which is returned typed as the interface.
        return JsonConvert.DeserializeObject<TConcrete>(serialized);
    }

    public List<T> DeserializeList<T>(string serialized)
    {
        return JsonConvert.DeserializeObject<List<T>>(serialized);
    }

    public List<TInterface> DeserializeList<TInterface, TConcrete>(string serialized) where TConcrete : TInterface
    {
        // The list's elements are typed by the interface, so a ConcreteConverter built from both
        // type arguments is handed to Json.NET for reading them.
        return JsonConvert.DeserializeObject<List<TInterface>>(serialized, new ConcreteConverter<TInterface, TConcrete>());
    }
}
