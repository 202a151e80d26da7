/*
 * Holds a campaign's name and start and end dates. Populate writes the JSON values into this
 * existing instance rather than returning a new one.
 */
using System;
using Newtonsoft.Json;

public class Campaign : ICampaign
{
    [JsonProperty(PropertyName = "name")]
    public string Name { get; private set; }

    [JsonProperty(PropertyName = "startDate")]
    public DateTime StartDate { get; private set; }

    [JsonProperty(PropertyName = "endDate")]
    public DateTime EndDate { get; private set; }
    public void Populate(string serializedSource)
    {
        JsonConvert.PopulateObject(serializedSource, this);
    }
}
