/*
 * Holds item type names; JSON reading goes through AvailableItemTypesConverter.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[JsonConverter(typeof(AvailableItemTypesConverter))]
public class AvailableItemTypes
{
    public List<string> List { get; set; }
}
