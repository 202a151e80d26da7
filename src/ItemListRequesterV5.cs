/*
 * Fetches catalog items by POSTing the filter as JSON and collects the results across pages.
 * BuildRequestURI picks the endpoint, FillRequestPost and GetAdditionalHeaders shape the request,
 * and OnElementsAvailable handles each response. Progress per filter lives in
 * _requestDataByFilter. The first page of a search requests the remaining pages. Once every
 * expected page has answered, the items go to the additional-data requester and then to the
 * caller, with any requested ids that did not come back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class ItemListRequesterV5 : ElementListRequester<ICatalogItem, ICatalogItemFilter> {
    /// <summary>
    /// Holds state per filter while its pages are outstanding; an entry is created on page 1 and
    /// removed once the callback has run.
    /// </summary>
    private readonly Dictionary<ICatalogItemFilter, RequestData> _requestDataByFilter = new Dictionary<ICatalogItemFilter, RequestData>();
    private readonly ItemListFactory _catalogItemListFactory;
    private readonly IHttpHeadersFactory _httpHeadersFactory;
    private readonly ISerializer _serializer;
    private readonly IEncoding _encoding;
    private readonly IItemListAdditionalDataRequester _itemAdditionalDataRequester;

    public ItemListRequesterV5(INetwork network,
                               API api,
                               ItemListFactory catalogItemListFactory,
                               IHttpHeadersFactory httpHeadersFactory,
                               ISerializer serializer,
                               IEncoding encoding,
                               IItemListAdditionalDataRequester itemAdditionalDataRequester)
        : base(network, api) {
        _catalogItemListFactory = catalogItemListFactory;
        _httpHeadersFactory = httpHeadersFactory;
        _serializer = serializer;
        _encoding = encoding;
        _itemAdditionalDataRequester = itemAdditionalDataRequester;
    }

    /// <summary>
    /// Guideline and composite loads need their id and have their own endpoints; every other
    /// request type, including search, uses the search endpoint.
    /// </summary>
    protected override string BuildRequestURI(ICatalogItemFilter filter) {
        if (filter.ItemsRequestType == null) {
            Logger.LogError("No item request type specified in the filter");
            throw new ArgumentNullException("ItemsRequestType");
        }

        if (filter.ItemsRequestType == CatalogItemRequestType.GUIDELINE_LOAD) {
            if (string.IsNullOrEmpty(filter.GuidelineId)) {
                Logger.LogError("No id of guideline specified");
                throw new ArgumentNullException("GuidelineId");
            }

            return _api.Url + "/privates/guidelines/" + filter.GuidelineId + "/items";
        }

        if (filter.ItemsRequestType == CatalogItemRequestType.COMPOSITE_LOAD) {
            if (string.IsNullOrEmpty(filter.Composite3dId)) {
                Logger.LogError("No id of composite specified");
                throw new ArgumentNullException("Composite3dId");
            }

            return _api.Url + "/privates/composite3D/" + filter.Composite3dId + "/items";
        }

        return _api.Url + "/privates/items/search";
    }

    protected override MethodType GetMethodType() {
        return MethodType.POST;
    }

    protected override byte[] FillRequestPost(ICatalogItemFilter filter) {
        byte[] postBytes;
        // Serialization or encoding failures are rethrown as ArgumentException, keeping the
        // original as the inner exception.
        try {
            var serialized = _serializer.Serialize(filter, true);
            postBytes = _encoding.GetUTF8Bytes(serialized);
        }
        catch (Exception e) {
            throw new ArgumentException("Could not generate post data for ItemsList request: " + e.Message,
                                        e);
        }

        return postBytes;
    }

    protected override IHttpHeaders GetAdditionalHeaders() {
        return _httpHeadersFactory.Create(new Dictionary<string, List<string>> {
            { "Content-Type", new List<string> { "application/json" } }
        });
    }

    protected override void OnElementsAvailable(IHttpResponse response,
                                                ICatalogItemFilter filter,
                                                Action<List<ICatalogItem>, List<string>> onElementListReceivedCallback) {
        RequestData requestData;

        // Page 1 must start with a filter that is not yet tracked. Later pages reuse the entry
        // that page 1 created, and the indexer throws if there is none. A page-1 response for a
        // filter that is still tracked is rejected with a null callback.
        if (!_requestDataByFilter.ContainsKey(filter) && filter.Page == 1) {
            _requestDataByFilter[filter] = new RequestData();
            requestData = _requestDataByFilter[filter];
        }
        else if (filter.Page != 1) {
            requestData = _requestDataByFilter[filter];
        }
        else {
            Logger.LogError("Filter already in use, we should use a new filter for each request (except to request multiple pages)");
            onElementListReceivedCallback.Invoke(null, null);
            return;
        }

        // Copies the requested ids, used at the end to report which were not returned; null when
        // the filter has no ids.
        var filterIds = filter.Ids?.ToList();
        List<ICatalogItem> items = null;
        if (response.StatusDone) {
            try {
                var elementList = _catalogItemListFactory.Create();
                elementList.Populate(response.Text);
                items = elementList.Elements;

                // Only the first page of a search fans out: it reads X-Total-Count (0 if absent)
                // and requests pages 2..N by setting Page on the same filter object.
                if (filter.ItemsRequestType == CatalogItemRequestType.SEARCH &&
                    filter.Page == 1) {
                    var totalCount = 0;
                    if (response.AllHeadersKeys.Contains("X-Total-Count")) {
                        totalCount = int.Parse(response.GetHeaderValues("X-Total-Count")[0]);
                    }

                    if (totalCount > filter.ItemsPerPage) {
                        // Ceiling division: 45 items at 20 per page gives 44 / 20 + 1 = 3, so
                        // PagesLeft becomes 3 and pages 2 and 3 are requested.
                        var pageCount = (totalCount - 1) / filter.ItemsPerPage + 1;
                        requestData.PagesLeft = pageCount;

                        for (var p = 2; p <= pageCount; p++) {
                            filter.Page = p;
                            Request(filter, onElementListReceivedCallback);
                        }
                    }
                }
            }
            catch (Exception e) {
                Logger.LogError(
                    "Items deserialization failed: " + e.Message + "\nSerialized content: " + response.Text);
            }
        }
        else {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n ");
        }

        if (items != null) {
            requestData.ItemsReceived.AddRange(items);
        }

        // Every response, failed or not, uses up one page. With the default of 1, a single-page
        // result finishes here; the 3-page example returns twice and finishes on the third
        // response.
        if (--requestData.PagesLeft > 0) {
            return;
        }

        // Null entries are dropped first; an empty result passes no items and the full requested
        // id list.
        requestData.ItemsReceived?.RemoveAll(item => item == null);
        if (requestData.ItemsReceived == null || requestData.ItemsReceived.Count == 0) {
            onElementListReceivedCallback.Invoke(null, filterIds);
            _requestDataByFilter.Remove(filter);
            return;
        }

        var fetchedIds = requestData.ItemsReceived.Select(x => x.Id).ToList();
        // Requested ids absent from the fetched items; null when the filter carried no ids.
        var missingItemIds = filterIds?.Except(fetchedIds).ToList();
        try {
            // The callback fires and the entry is removed when the requester signals completion;
            // if it throws, the items are delivered without that data.
            _itemAdditionalDataRequester.Request(requestData.ItemsReceived,
                                                 filter.RequestAsset,
                                                 filter.RequestCompositeSource, () => {
                                                     onElementListReceivedCallback.Invoke(requestData.ItemsReceived,
                                                         missingItemIds);
                                                     _requestDataByFilter.Remove(filter);
                                                 });
        }
        catch (Exception e) {
            Logger.LogError("Failed to request additional data for items :\n" + e);
            onElementListReceivedCallback.Invoke(requestData.ItemsReceived, missingItemIds);
            _requestDataByFilter.Remove(filter);
        }
    }

    /// <summary>
    /// PagesLeft starts at 1 for the first response and a multi-page search raises it to the page
    /// count.
    /// </summary>
    private class RequestData {
        public int PagesLeft { get; set; } = 1;
        public List<ICatalogItem> ItemsReceived { get; set; } = new List<ICatalogItem>();
    }
}
