/*
 * Deserializes catalog items from either a bare JSON array or an object with an "items" array, and
 * ConcreteConverter creates each entry as a CatalogItem.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class CatalogItemList : IElementList<ICatalogItem>
{
    [JsonProperty("items", ItemConverterType = typeof(ConcreteConverter<ICatalogItem, CatalogItem>))]
    public List<ICatalogItem> Elements { get; private set; }

    public void Populate(string serializedSource)
    {
        // Parsing once to inspect the token type lets both response shapes share this method,
        // after which the chosen path parses the text again.
        if (JToken.Parse(serializedSource) is JArray)
        {
            Elements = JsonConvert.DeserializeObject<List<ICatalogItem>>(serializedSource, new ConcreteConverter<ICatalogItem, CatalogItem>());
        }
        else
        {
            JsonConvert.PopulateObject(serializedSource, this);
        }
    }
    
}
