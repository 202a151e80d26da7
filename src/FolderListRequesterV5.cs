/*
 * Fetches folders with a GET from REST endpoints and parses the reply through the injected
 * serializer. A catalog request needs exactly one of GuidelineId or Composite3dId and may add type
 * filters to the query string, while a personal request uses a fixed path. For a catalog request,
 * the reply becomes a CatalogTree that is flattened into a single list. For a personal request,
 * the reply becomes a list of FolderItem objects. Any parsing failure is logged, and the callback
 * then receives a null list.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using UnityEngine;

public class FolderListRequesterV5 : ElementListRequester<IFolderItem, IFolderItemFilter>
{
    private readonly ISerializer _serializer;

    private FolderListRequesterV5(INetwork network, API api, ISerializer serializer)
        : base(network, api)
    {
        _serializer = serializer;
    }

    protected override string BuildRequestURI(IFolderItemFilter filter)
    {
        if (filter.FoldersRequestType is null)
        {
            Logger.LogError("No folder request type specified in the filter");
            throw new ArgumentNullException(nameof(filter.FoldersRequestType));
        }

        // Because null was rejected above, the default branch only catches enum values other than
        // Catalog and Personal.
        switch (filter.FoldersRequestType)
        {
            case FolderItemRequestType.Catalog:
                // Setting both ids is rejected here, and setting neither is rejected in the else
                // branch below.
                if (!string.IsNullOrEmpty(filter.GuidelineId) && !string.IsNullOrEmpty(filter.Composite3dId))
                {
                    throw new ArgumentException("Incoherent filter entries has been found : GuidelineId and Composite3dId should not be both specified");
                }

                string requestUri;
                if (!string.IsNullOrEmpty(filter.GuidelineId))
                {
                    requestUri = _api.Url + "/privates/guidelines/" + filter.GuidelineId + "/catalog/tree";
                }
                else if (!string.IsNullOrEmpty(filter.Composite3dId))
                {
                    requestUri = _api.Url + "/privates/composite3D/" + filter.Composite3dId + "/catalog/tree";
                }
                else
                {
                    throw new ArgumentException("Filter entry is missing : either GuidelineId or Composite3dId should be specified");
                }

                // For example, Types {"a","b"} gives "?type[]=a&type[]=b". Null or empty Types add
                // no query string.
                if (filter.Types?.Any() ?? false)
                {
                    requestUri += "?type[]=" + string.Join("&type[]=", filter.Types);
                }

                return requestUri;
            case FolderItemRequestType.Personal:
                return _api.Url + "/guidelines/personalfolders";
            default:
                Logger.LogError("No folder request type specified in the filter");
                throw new ArgumentNullException(nameof(filter.FoldersRequestType));
        }
    }

    /// <summary>
    /// A GET sends no body, which is why FillRequestPost returns null.
    /// </summary>
    protected override MethodType GetMethodType() => MethodType.GET;

    protected override byte[] FillRequestPost(IFolderItemFilter filter) => null;

    protected override IHttpHeaders GetAdditionalHeaders() => null;

    protected override void OnElementsAvailable(IHttpResponse response, IFolderItemFilter filter, Action<List<IFolderItem>, List<string>> onElementListReceivedCallback)
    {
        List<IFolderItem> folderList = null;
        // The empty-body check sits in the same condition, so an empty successful reply is logged
        // as a request error.
        if (response.StatusDone && !string.IsNullOrEmpty(response.Text))
        {
            try
            {
                // The parse shape follows the request type, matching the endpoint that
                // BuildRequestURI chose.
                if (filter.FoldersRequestType == FolderItemRequestType.Catalog)
                {
                    var catalogTree = _serializer.Deserialize<CatalogTree>(response.Text);
                    if (catalogTree == null)
                    {
                        // Null results are turned into exceptions so they share the single logging
                        // path in the catch below.
                        throw new Exception("failed to deserialize catalog tree.");
                    }

                    folderList = catalogTree.GetAllFolders();
                }
                else
                {
                    folderList = _serializer.DeserializeList<IFolderItem, FolderItem>(response.Text);
                    if (folderList == null)
                    {
                        throw new Exception("failed to deserialize personal folders.");
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions thrown by GetAllFolders also land here. In every failing case
                // folderList is still null, because no assignment has completed.
                Logger.LogError("Could not populate folder item list : " + exception.Message);
            }
        }
        else
        {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
        }
        
        // The callback runs exactly once per response, and its second argument is always null.
        onElementListReceivedCallback(folderList, null);
    }

    /// <summary>
    /// Maps a reply object holding "brands" and "folders" arrays, where each entry pairs a folder
    /// item with an itemCount.
    /// </summary>
    public class CatalogTree
    {
        [JsonProperty(PropertyName = "brands")]
        public List<BrandInfo> BrandsInfo { get; set; }

        [JsonProperty(PropertyName = "folders")]
        public List<CatalogFolder> CatalogFolders { get; set; }

        /// <summary>
        /// Brands come first, then folders, each in reply order, and ItemCount is dropped. For
        /// example, 2 brands and 3 folders give 5 items, with the brands at indexes 0 and 1. A
        /// missing or empty brands or folders array throws instead of returning a partial list.
        /// </summary>
        public List<IFolderItem> GetAllFolders()
        {
            var folders = new List<IFolderItem>();
            if (BrandsInfo?.Count > 0)
            {
                folders.AddRange(BrandsInfo?.Select(brandInfo => brandInfo.Brand));
            }
            else
            {
                throw new Exception("No brands in the catalog tree");
            }

            if (CatalogFolders?.Count > 0)
            {
                folders.AddRange(CatalogFolders.Select(catalogFolder => catalogFolder.Folder));
            }
            else
            {
                throw new Exception("No folders in the catalog tree");
            }

            return folders;
        }

        public class BrandInfo
        {
            [JsonProperty(PropertyName = "brand"), JsonConverter(typeof(ConcreteConverter<IFolderItem, FolderItem>))]
            public IFolderItem Brand { get; set; }

            [JsonProperty(PropertyName = "itemCount")]
            public int ItemCount { get; set; }
        }

        public class CatalogFolder
        {
            [JsonProperty(PropertyName = "folder"), JsonConverter(typeof(ConcreteConverter<IFolderItem, FolderItem>))]
            public IFolderItem Folder { get; set; }

            [JsonProperty(PropertyName = "itemCount")]
            public int ItemCount { get; set; }
        }
    }
}
