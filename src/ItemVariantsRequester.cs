/*
 * Posts item ids as JSON to the variant search endpoint and hands the parsed variants to a
 * callback. Request checks its input, builds the body with FillRequestPost and a Content-Type
 * header with GetAdditionalHeaders. OnItemVariantsReceived later gets a list from the factory,
 * populates it from the response text and invokes the callback. The callback receives null on
 * empty input or when the response is not done.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

public class ItemVariantsRequester : IItemVariantsRequester
{
    /// <summary>
    /// Shared UTF-8 encoding for turning the serialized search into request bytes.
    /// </summary>
    private static readonly Encoding _encoding = Encoding.UTF8;
    
    private readonly INetwork _network;
    private readonly API _api;
    private readonly ISerializer _serializer;
    private readonly IHttpHeadersFactory _httpHeadersFactory;
    private readonly ItemVariantsListFactory _itemVariantsListFactory;

    protected ItemVariantsRequester(
        INetwork network, 
        API api,
        ItemVariantsListFactory itemVariantsListFactory,
        IHttpHeadersFactory httpHeadersFactory,
        ISerializer serializer)
    {
        _network = network;
        _api = api;
        _itemVariantsListFactory = itemVariantsListFactory;
        _httpHeadersFactory = httpHeadersFactory;
        _serializer = serializer;
    }
    
    public void Request(List<string> itemIds, Action<List<IItemVariants>> onItemVariantsAvailable)
    {
        // Checked first because every later path, including the failure paths, invokes the
        // callback.
        if (onItemVariantsAvailable == null)
            throw new ArgumentNullException(nameof(onItemVariantsAvailable));
        
        // Empty input is reported to the callback at once with null, and no request is sent.
        if (itemIds == null || itemIds.Count == 0)
        {
            Logger.LogError("itemIds is null or empty, cannot fetch variants !");
            onItemVariantsAvailable.Invoke(null);
            return;
        }
        
        // FillRequestPost runs before the send, so a serialization failure throws out of Request
        // and the callback is never invoked.
        _network.SendRequestAsync(
            _api.Url + "/privates/items/variant/search",
            (response) => OnItemVariantsReceived(response, onItemVariantsAvailable),
            #pragma warning disable CS0618
            Priority.LOW,
            #pragma warning restore CS0618
            MethodType.POST,
            FillRequestPost(itemIds),
            -1L,
            GetAdditionalHeaders());
    }
    
    private void OnItemVariantsReceived(IHttpResponse response, Action<List<IItemVariants>> onItemVariantsAvailable)
    {
        if (!response.StatusDone)
        {
            Logger.LogError("An error occurred while requesting item variants! \n" + response.Text);
            onItemVariantsAvailable.Invoke(null);
            return;
        }
        
        // Declared outside the try so the callback still runs after an exception; if Create
        // throws, it stays null.
        IItemVariantsList variants = null;
        try
        {
            variants = _itemVariantsListFactory.Create();
            variants.Populate(response.Text);
        }
        catch (Exception exc)
        {
            #pragma warning disable CS0618
            Logger.LogError("ItemVariants deserialization failed:\n" + response.Text + "\n" + exc);
            #pragma warning restore CS0618
        }
        
        // The callback gets null when Create failed. When Populate threw, it gets List as it was
        // left, which is null on a list that was never populated.
        onItemVariantsAvailable.Invoke(variants?.List);
    }
    
    private byte[] FillRequestPost(List<string> ids)
    {
        byte[] bytes;
        ItemIds search = new ItemIds(ids); 
        try
        {
            var serializedObj = _serializer.Serialize(search, false, false);
            bytes = _encoding.GetBytes(serializedObj);
        }
        catch (Exception e)
        {
            // Wraps the serializer or encoding failure and keeps it as the inner exception.
            throw new ArgumentException("Could not generate post data for ItemVariantsRequest: " + e.Message, e);
        }
        
        return bytes;
    }

    private IHttpHeaders GetAdditionalHeaders()
    {
        IHttpHeadersFactory factory = _httpHeadersFactory;
        
        // Each header name maps to a list of values; here only the JSON content type is set.
        Dictionary<string, List<string>> headers = new Dictionary<string, List<string>> {{"Content-Type", new List<string> {"application/json"}}};
        
        return factory.Create(headers);
    }
    
    /// <summary>
    /// Request body type. Ids keeps a reference to the caller's list, and the attribute names it
    /// "id" when Json.NET serializes it.
    /// </summary>
    private class ItemIds
    {
        public ItemIds(List<string> ids)
        {
            Ids = ids;
        }
        
        [JsonProperty(PropertyName = "id")]
        public List<string> Ids { get; }
    }
}
