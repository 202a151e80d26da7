/*
 * Sends web service requests and passes each answer to the code that asked for it. A single
 * instance is reached through GetInstance. Zenject supplies its dependencies through Init, and
 * Awake builds every endpoint URI from the API base address. Catalog, folder and guideline lookups
 * become filter dictionaries that factories turn into filters for injected requesters. Turnover,
 * market and theme calls send XML through INetwork, and a private handler parses each answer for a
 * callback kept in a field. Search answers find their caller by an id in the request URI,
 * guideline source requests run one at a time through a queue, and static helpers edit data filter
 * XML documents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// Implementation of service manager,
/// Used to call the webservice from the webserver and to ensure its diffusion to its respective receivers
/// </summary>
[AddComponentMenu("LORREDOR/Displayer/Managers/Services manager")]
public partial class ServicesManager : MonoBehaviour
{
    #region Local classes

    /// <summary>
    /// Provides the webservice uri used in this application
    /// </summary>
    public class SearchService
    {
        /// <summary>
        /// Full address of the search list endpoint, set in Awake from the API base URL. It stays
        /// null until an instance has run Awake. Being static, it is shared by every caller,
        /// including GetTurnoverDatasets and the SearchApi registration.
        /// </summary>
        public static string getList;
    }

    /// <summary>
    /// Pairs a guideline id with the callback waiting for its source, so a request can sit in the
    /// queue until the one before it has been answered.
    /// </summary>
    private class GuidelineSourceRequest
    {
        public string guidelineId;
        public Action<string> callback;
        public GuidelineSourceRequest(string guidelineId, Action<string> callback)
        {
            this.guidelineId = guidelineId;
            this.callback = callback;
        }
    }

    /// <summary>
    /// Used to create webservice channel and separate received answers
    /// </summary>
    private class SearchApi
    {
        /// <summary>
        /// Maps each service URI to the handler for its HTTP responses. RequestSearch looks up the
        /// handler by the same URI string it sends to, without the id query suffix, so the keys
        /// must match that string exactly.
        /// </summary>
        private Dictionary<string, System.Action<IHttpResponse>> m_services;
        public SearchApi()
        {
            m_services = new Dictionary<string, System.Action<IHttpResponse>>();
        }

        ///<summary>
        /// <para>Adds a service in the api</para>
        ///</summary>
        ///<param name="serviceUri">Specified service uri</param>
        ///<param name="httpResponseCallback">Expected uri callback</param>
        public void AddService(string serviceUri, System.Action<IHttpResponse> httpResponseCallback)
        {
            // Dictionary.Add throws an ArgumentException if the same URI is registered twice, so
            // each service URI can be added only once per SearchApi.
            m_services.Add(serviceUri, httpResponseCallback);
        }

        ///<summary>
        /// <para>Gets the callback related to the uri service</para>
        ///</summary>
        ///<param name="serviceUri">Uri service</param>
        public System.Action<IHttpResponse> GetHttpResponseCallback(string serviceUri)
        {
            System.Action<IHttpResponse> responseCallback = null;
            // Unregistered URIs yield null rather than throwing, so RequestSearch passes a null
            // handler to the network layer for any URI that Awake did not register.
            if (m_services.TryGetValue(serviceUri, out responseCallback))
            {
                return responseCallback;
            }
            return null;
        }
    }

    #endregion Local classes

    #region Private Fields
    /// <summary>
    /// Internal API use
    /// </summary>
    private SearchApi m_searchApi;

#pragma warning disable 414
    /// <summary>
    /// Endpoint addresses built in Awake by appending a fixed path to the API base URL; for
    /// example, a base B gives B/data/market/getall for the markets list.
    /// </summary>
    private string m_documentApiGetDocumentXmlUri;
    private string m_categoryApiGetUserFolderUri;
    private string m_visualElementThemesListUri;
    private string m_turnoverPercentagePerZoneUri;
    private string m_turnoverColorUri;

    private string m_allMarketsListUri;

    private string m_getGranularitiesUri;

    private string m_getSegmentationValuesUri;

    private string m_getTurnoverFilteredPeriods;
#pragma warning restore

    /// <summary>
    /// Provides callback for response services
    /// </summary>
    private System.Action<VO_VisualElementTheme[]> m_onVisualElementThemesAvailableCallback;

    /// <summary>
    /// Provides the callback for response service with percent turnover in zones
    /// </summary>
    private System.Action<List<float>> m_onTurnoverPercentAvailableCallback;

    /// <summary>
    /// Provides the callback of the item turnover colors request
    /// </summary>
    private System.Action<Dictionary<string, Color>> m_onItemsTurnoverColorsAvailableCallback;

    /// <summary>
    /// Provides the callback of the markets list request
    /// </summary>
    private System.Action<VO_Market[]> m_onAllMarketsListAvailableCallback;

    /// <summary>
    /// Each callback field holds only the callback from the latest call of its request method. The
    /// matching handler invokes whatever is stored when the answer arrives, so overlapping calls of
    /// one method all report to the newest callback.
    /// </summary>
    private System.Action<SerializableDictionary<int, string>[]> m_onTurnoverGranularitiesAvailableCallback;

    private System.Action<SerializableDictionary<string, string>> m_onTurnoverSegmentationValuesAvailableCallback;

    private System.Action<SerializableDictionary<int, SerializableDictionary<int, double>>> m_onTurnoverFilteredPeriodsAvailableCallback;

    private System.Action<XmlDocument> m_onUserSettingAvailableCallback;

    /// <summary>
    /// Guideline source state: the request currently waiting for an answer, or null when none is in
    /// flight, and the requests queued behind it in arrival order.
    /// </summary>
    private GuidelineSourceRequest _currentGuidelineSourceRequest;
    private Queue<GuidelineSourceRequest> _pendingGuidelineSourceRequests;

    /// <summary>
    /// Main network interface.
    /// </summary>
    private INetwork m_networkManager;
    private API _api;
    private IGuidelineSourceRequester _guidelineSourceRequester;
    private IElementListRequester<IFolderItem, IFolderItemFilter> _folderListRequester;
    private IElementListRequester<ICatalogItem, ICatalogItemFilter> _itemListRequester;
    private IElementListRequester<IGuideline, IGuidelineFilter> _guidelineListRequester;

    private ElementFilterFactory<ICatalogItemFilter> _catalogFilterFactory;
    private ElementFilterFactory<IFolderItemFilter> _folderFilterFactory;
    private ElementFilterFactory<IGuidelineFilter> _guidelineFilterFactory;
    private IItemTypes _itemTypes;
    private IGuidelineTypes _guidelineTypes;

    /// <summary>
    /// Session information resolved lazily through Zenject when Value is first read. Its IsV5,
    /// GuidelineContext and ElementId decide which criteria the catalog, guideline and folder
    /// lookups add.
    /// </summary>
    private LazyInject<ISessionInfo> _sessionInfo;

    #region Singleton

    /// <summary>
    /// Set by the first instance to run Awake; GetInstance returns null before that.
    /// </summary>
    private static ServicesManager m_instance;

    /// <summary>
    /// Provides instance of manager
    /// </summary>
    public static ServicesManager GetInstance()
    {
        return m_instance;
    }

    #endregion Singleton

    #endregion Private Fields

    #region Public Methods

    /// <summary>
    /// Zenject calls this injection method on the component. Awake reads _api.Url, so injection
    /// must have happened before Awake, or building the URIs fails with a null reference.
    /// </summary>
    [Inject, UsedImplicitly]
    private void Init(
        INetwork network, API api,
        IGuidelineSourceRequester guidelineSourceRequester,
        IElementListRequester<IFolderItem, IFolderItemFilter> folderListRequester,
        ElementFilterFactory<ICatalogItemFilter> catalogFilterFactory,
        ElementFilterFactory<IFolderItemFilter> folderFilterFactory,
        IElementListRequester<ICatalogItem, ICatalogItemFilter> itemListRequester,
        IItemTypes itemTypes, IGuidelineTypes guidelineTypes,
        IElementListRequester<IGuideline, IGuidelineFilter> guidelineListRequester,
        ElementFilterFactory<IGuidelineFilter> guidelineFilterFactory, LazyInject<ISessionInfo> sessionInfo)
    {
        m_networkManager = network;
        _api = api;
        _guidelineSourceRequester = guidelineSourceRequester;
        _folderListRequester = folderListRequester;
        _itemListRequester = itemListRequester;
        _catalogFilterFactory = catalogFilterFactory;
        _folderFilterFactory = folderFilterFactory;
        _itemTypes = itemTypes;
        _guidelineTypes = guidelineTypes;
        _guidelineListRequester = guidelineListRequester;
        _guidelineFilterFactory = guidelineFilterFactory;
        _sessionInfo = sessionInfo;
    }

    public virtual void Awake()
    {
        // Singleton
        if (m_instance != null)
        {
            // A second instance logs an error and removes only this component from its GameObject.
            // It returns before building any URIs or touching the shared singleton.
            Logger.LogError("Services manager must be a singleton!\n");
            Destroy(this);
            return;
        }

        m_instance = this;
        Logger.Log("Services manager initialized\n");

        // Init webservice uri
        string baseUri = _api.Url;
        // This string is both the SearchApi key registered below and the URI that
        // GetTurnoverDatasets passes to RequestSearch, which is how a search answer finds its
        // handler.
        SearchService.getList = baseUri + "/data/search/getlist";

        // Authenticated API
        m_searchApi = new SearchApi();

        // Only the search list URI is registered. RequestSearch therefore finds a handler only
        // when it is called with SearchService.getList; any other URI gets a null handler.
        m_searchApi.AddService(SearchService.getList, OnSearchGetListRequestAnswered);

        // Document api
        m_documentApiGetDocumentXmlUri = baseUri + "/data/document/getdocumentxml";

        // Category api
        m_categoryApiGetUserFolderUri = baseUri + "/data/category/getuserfolder";

        // Theme list
        m_visualElementThemesListUri = baseUri + "/data/visualelementtheme/getlist";

        // Turnover percentage per zone
        m_turnoverPercentagePerZoneUri = baseUri + "/data/turnover/getpercentagebyzone";

        // Gradient uri
        m_turnoverColorUri = baseUri + "/data/turnover/getgradient";

        // Markets list
        m_allMarketsListUri = baseUri + "/data/market/getall";

        // Granularities list
        m_getGranularitiesUri = baseUri + "/data/turnover/getgranularities";

        // Segmentation values list
        m_getSegmentationValuesUri = baseUri + "/data/turnover/getsegmentationvalues";

        // Periods list with filter criteria
        m_getTurnoverFilteredPeriods = baseUri + "/data/turnover/getfilteredperiods";

        // The guideline source queue starts empty with nothing in flight. GetGuidelineSource
        // relies on the queue existing, so guideline requests need Awake to have run.
        _currentGuidelineSourceRequest = null;
        _pendingGuidelineSourceRequests = new Queue<GuidelineSourceRequest>();
    }

    /// <summary>
    /// Wrapper of the search request to allow the one time configuration of each property
    /// </summary>
    /// <param name="searchServiceUri"> Uri of the search service</param>
    /// <param name="searchFilter"> Filter criteria used for search</param>
    /// <param name="onServiceAnsweredCallback">Callback called on search answered</param>
    public void RequestSearch(string searchServiceUri, VO_Search_Filter searchFilter,
        System.Action<List<IElement>, List<string>> onServiceAnsweredCallback)
    {
        // The single filter is stored under key 0 of the search's filter dictionary, so this
        // overload always sends a search with exactly one filter.
        VO_Search catalogItemSearch = new VO_Search()
        {
            filter = new SerializableDictionary<int, VO_Search_Filter>()
            {
                { 0, searchFilter }
            }
        };

        RequestSearch(searchServiceUri, catalogItemSearch, onServiceAnsweredCallback);
    }

    /// <summary>
    /// Creates a http request and expects it to be properly serialize. On
    /// http answered the callback registered for the service uri will
    /// ensure the correct assignation of it.
    /// </summary>
    /// <remarks>
    /// The request must be wrapped as a parameter to avoid the xml encoding is not changed to UTF-16.
    /// </remarks>
    /// <param name="searchServiceUri">
    /// Uri used by the request
    /// </param>
    /// <param name="search">
    /// Search Value Object serialized and used as main parameter in the request
    /// </param>
    public void RequestSearch(string searchServiceUri, VO_Search search,
        System.Action<List<IElement>, List<string>> onServiceAnsweredCallback)
    {
        // Parameter request: must be wrapped as it is in the root element
        StringWriter searchReqParam = new StringWriter();
        // The search object is serialized to a StringWriter, whose output starts with an XML
        // declaration naming UTF-16 as the encoding.
        XmlSerializer serializer = new XmlSerializer(typeof(VO_Search));
        serializer.Serialize(searchReqParam, search);

        // Removes the root element that is the encoded element as UTF-16
        XmlDocument document = new XmlDocument();
        document.LoadXml(searchReqParam.ToString());
        // The loaded document's first child is that declaration, and its next sibling is the
        // serialized root element. Taking only the root's InnerXml drops both, so the body carries
        // neither the declaration nor the root with its namespace attributes.
        XmlNode matchingRequestXMLNode = document.FirstChild.NextSibling;

        string searchReqText = String.Empty;
        // The children are re-wrapped in a search element with a type attribute, URL-escaped as
        // UTF-8 and sent as the parameters field of a form body. A child sequence X thus becomes
        // parameters= followed by the escaped text of <search type="VO_Search">X</search>.
        searchReqText = "parameters=" + WWW.EscapeURL(
            "<search type=\"VO_Search\">" + matchingRequestXMLNode.InnerXml + "</search>",
            Encoding.UTF8);
        byte[] searchReqBytes = Encoding.UTF8.GetBytes(searchReqText);

        // Create returns a request carrying an id. GetServiceRequest later finds the request by
        // that id and supplies its responseCallback, which is how the answer gets back to this
        // caller.
        LORREDOR.Displayer.Services.SearchRequest searchRequest = LORREDOR.Displayer.Services.SearchRequest.Create(
            searchServiceUri,
            searchReqBytes,
            onServiceAnsweredCallback);

        // When Create returns null, no HTTP request is sent and the callback is never invoked.
        if (searchRequest != null)
        {
            // The id rides along in the query string: a service URI U and id 42 give U?id=42.
            // InvokeSearchRequestCallback parses the digits after the last id= to find the request
            // again, while the handler itself is looked up by U without the suffix.
            string uri = searchServiceUri + "?id=" + searchRequest.id;
            m_networkManager.SendRequestAsync(
                uri,
                m_searchApi.GetHttpResponseCallback(searchServiceUri),
                Priority.MEDIUM,
                MethodType.POST,
                searchReqBytes);
        }
    }

    /// <summary>
    /// Requests full text search on catalog items
    /// </summary>
    /// <param name="searchText">The requested full text</param>
    /// <param name="onCatalogItemsReceived">Callback called on respond service</param>
    public void CatalogGetListFromFullTextSearch(string searchText,
        Action<List<ICatalogItem>, List<string>> onCatalogItemsReceived)
    {
        // A null callback is logged and nothing is requested, since the catch block below would
        // otherwise have no receiver to report a failure to.
        if (null == onCatalogItemsReceived)
        {
            Logger.LogError("CatalogGetListFromFullTextSearch callback is undefined!\n");
            return;
        }

        try
        {
            // TYPES lists the name of every item type whose IsUsed is true, except StoreComponent.
            // For types A (used), B (unused) and StoreComponent, the list is just A.
            var dictionary = new Dictionary<ElementFilter.FilterCategory, List<string>>
            {
                { ElementFilter.FilterCategory.TEXT, new List<string> { searchText } },
                { ElementFilter.FilterCategory.TYPES, _itemTypes.All.Except(new List<IItemType> { _itemTypes.StoreComponent }).Where(i => i.IsUsed).Select(i => i.Name).ToList() },
                { ElementFilter.FilterCategory.IS_ENABLED, new List<string> { "true" } },
                { ElementFilter.FilterCategory.IS_ARCHIVED, new List<string> { "false" } },
                { ElementFilter.FilterCategory.SORT, new List<string> { "name" } },
                { ElementFilter.FilterCategory.ORDER, new List<string> { "asc" } },
                { ElementFilter.FilterCategory.REQUEST_TYPE,
                    new List<string>() { CatalogItemRequestType.SEARCH.ToString() } },
            };

            // Outside V5 sessions, the search is also restricted to the brand, market and root
            // folder ids that SceneManager links to the current document.
            if (!_sessionInfo.Value.IsV5)
            {
                dictionary.Add(ElementFilter.FilterCategory.BRAND_IDS, SceneManager.GetInstance().DocumentLinkedBrandIdList);
                dictionary.Add(ElementFilter.FilterCategory.MARKET_IDS, SceneManager.GetInstance().DocumentMarketIdList);
                dictionary.Add(ElementFilter.FilterCategory.ROOTFOLDER_IDS, SceneManager.GetInstance().DocumentLinkedFolderIdList);
            }

            // Exactly one of GUIDELINE_ID or COMPOSITE3D_ID is added, both carrying the session's
            // ElementId, depending on whether the session is in guideline context.
            if (_sessionInfo.Value.GuidelineContext)
            {
                dictionary.Add(ElementFilter.FilterCategory.GUIDELINE_ID, new List<string> { _sessionInfo.Value.ElementId });
            }
            else
            {
                dictionary.Add(ElementFilter.FilterCategory.COMPOSITE3D_ID, new List<string> { _sessionInfo.Value.ElementId });
            }

            // The factory turns the criteria dictionary into a typed filter, and the item list
            // requester answers onCatalogItemsReceived directly, so this method adds no handler of
            // its own.
            ICatalogItemFilter filter = _catalogFilterFactory.Create(dictionary);
            _itemListRequester.Request(filter, onCatalogItemsReceived);
        }
        catch (Exception e)
        {
            // Any exception while building the criteria or starting the request, including a null
            // SceneManager instance, ends with the callback receiving null for both lists.
            Debug.LogWarning("Could not search catalog items by name = " + searchText + ".\n" + e.Message);
            // Indicates that the service is not available
            onCatalogItemsReceived(null, null);
        }
    }

    /// <summary>
    /// Get all catalog items in the specified folder.
    /// </summary>
    /// <param name="folderId"> Actual folder </param>
    /// <param name="onCatalogItemsReceivedCallback"> Callback executed after service respond </param>
    public void GetCatalogItemsInFolder(
        string folderId, Action<List<ICatalogItem>, List<string>> onCatalogItemsReceivedCallback)
    {
        if (null == onCatalogItemsReceivedCallback)
        {
            Logger.LogError("GetCatalogItemsInFolder callback is undefined!\n");
            return;
        }

        try
        {
            // Same criteria as the full text search, with the folder id in place of the search
            // text.
            var dictionary = new Dictionary<ElementFilter.FilterCategory, List<string>>
            {
                { ElementFilter.FilterCategory.FOLDER_IDS, new List<string> { folderId } },
                { ElementFilter.FilterCategory.TYPES, _itemTypes.All.Except(new List<IItemType> { _itemTypes.StoreComponent }).Where(i => i.IsUsed).Select(i => i.Name).ToList() },
                { ElementFilter.FilterCategory.IS_ENABLED, new List<string> { "true" } },
                { ElementFilter.FilterCategory.IS_ARCHIVED, new List<string> { "false" } },
                { ElementFilter.FilterCategory.SORT, new List<string> { "name" } },
                { ElementFilter.FilterCategory.ORDER, new List<string> { "asc" } },
                { ElementFilter.FilterCategory.REQUEST_TYPE, new List<string> { CatalogItemRequestType.SEARCH.ToString() } },
            };
            // Outside V5 sessions, only the document's market ids are added here, not its brand or
            // root folder ids.
            if (!_sessionInfo.Value.IsV5)
            {
                dictionary.Add(ElementFilter.FilterCategory.MARKET_IDS, SceneManager.GetInstance().DocumentMarketIdList);
            }
            if (_sessionInfo.Value.GuidelineContext)
            {
                dictionary.Add(ElementFilter.FilterCategory.GUIDELINE_ID, new List<string> { _sessionInfo.Value.ElementId });
            }
            else
            {
                dictionary.Add(ElementFilter.FilterCategory.COMPOSITE3D_ID, new List<string> { _sessionInfo.Value.ElementId });
            }

            ICatalogItemFilter filter = _catalogFilterFactory.Create(dictionary);
            _itemListRequester.Request(filter, onCatalogItemsReceivedCallback);
        }
        catch (Exception e)
        {
            Debug.LogWarning("Could not request catalog items in folder id = " + folderId + ".\n" + e.Message);
            // Indicates that the service is not available
            onCatalogItemsReceivedCallback(null, null);
        }
    }

    /// <summary>
    /// Get all store component items in the specified folder.
    /// </summary>
    /// <param name="folderId"> Actual folder. </param>
    /// <param name="onStoreComponentItemsReceivedCallback"> Callback executed after service respond </param>
    public void GetStoreComponentsInFolder(
        string folderId, Action<List<ICatalogItem>, List<string>> onStoreComponentItemsReceivedCallback)
    {
        if (null == onStoreComponentItemsReceivedCallback)
        {
            Logger.LogError("GetStoreComponentsInFolder callback is undefined!\n");
            return;
        }

        try
        {
            // TYPES holds only the store component type name, the reverse of the catalog item
            // lookups, and no V5-dependent document filters are added.
            var dictionary = new Dictionary<ElementFilter.FilterCategory, List<string>>
            {
                { ElementFilter.FilterCategory.FOLDER_IDS, new List<string> { folderId } },
                { ElementFilter.FilterCategory.TYPES, new List<string> { _itemTypes.StoreComponent.Name } },
                { ElementFilter.FilterCategory.IS_ENABLED, new List<string> { "true" } },
                { ElementFilter.FilterCategory.REQUEST_TYPE, new List<string> { CatalogItemRequestType.SEARCH.ToString() } },
                { ElementFilter.FilterCategory.IS_ARCHIVED, new List<string> { "false" } },
                { ElementFilter.FilterCategory.SORT, new List<string> { "name" } },
                { ElementFilter.FilterCategory.ORDER, new List<string> { "asc" } },
            };
            if (_sessionInfo.Value.GuidelineContext)
            {
                dictionary.Add(ElementFilter.FilterCategory.GUIDELINE_ID, new List<string> { _sessionInfo.Value.ElementId });
            }
            else
            {
                dictionary.Add(ElementFilter.FilterCategory.COMPOSITE3D_ID, new List<string> { _sessionInfo.Value.ElementId });
            }

            ICatalogItemFilter filter = _catalogFilterFactory.Create(dictionary);
            _itemListRequester.Request(filter, onStoreComponentItemsReceivedCallback);
        }
        catch (Exception e)
        {
            Debug.LogWarning("Could not request store component items in folder id = " + folderId + ".\n" + e.Message);
            // Indicates that the service is not available
            onStoreComponentItemsReceivedCallback(null, null);
        }
    }

    /// <summary>
    /// Request guidelines in folder
    /// </summary>
    /// <param name="folderId"> Actual folder </param>
    /// <param name="onUserGuidelinesReceivedCallback"> Callback executed after service respond </param>
    public void GetUserGuidelinesInFolder(
        string folderId, Action<List<IGuideline>, List<string>> onUserGuidelinesReceivedCallback)
    {
        if (null == onUserGuidelinesReceivedCallback)
        {
            Logger.LogError("GetUserGuidelinesInFolder callback is undefined!\n");
            return;
        }

        try
        {
            // 3D guidelines are always requested, and 2D guidelines are added only outside V5
            // sessions, so a V5 session asks for one guideline type and other sessions ask for
            // two.
            List<string> filterGuidelineType = new List<string> { _guidelineTypes.Guideline3D };
            if (!_sessionInfo.Value.IsV5)
            {
                filterGuidelineType.Add(_guidelineTypes.Guideline2D);
            }
            // GUIDELINE_TYPES narrows results within the single element type named by
            // _guidelineTypes.Guideline. No sorting, session element or document filters are
            // applied to this lookup.
            var dictionary = new Dictionary<ElementFilter.FilterCategory, List<string>>
            {
                { ElementFilter.FilterCategory.FOLDER_IDS, new List<string> { folderId } },
                { ElementFilter.FilterCategory.GUIDELINE_TYPES, filterGuidelineType },
                { ElementFilter.FilterCategory.TYPES, new List<string> { _guidelineTypes.Guideline } },
                { ElementFilter.FilterCategory.IS_ENABLED, new List<string> { "true" } },
                { ElementFilter.FilterCategory.IS_ARCHIVED, new List<string> { "false" } },
            };

            IGuidelineFilter filter = _guidelineFilterFactory.Create(dictionary);
            _guidelineListRequester.Request(filter, onUserGuidelinesReceivedCallback);
        }
        catch (Exception e)
        {
            Debug.LogWarning("Could not request personal guidelines in folder id = " + folderId + ".\n" + e.Message);
            // Indicates that the service is not available
            onUserGuidelinesReceivedCallback(null, null);
        }
    }

    /// <summary>
    /// Public entry point that packs the id and callback into a request record so the request can
    /// be queued.
    /// </summary>
    public void GetGuidelineSource(string guidelineId, Action<string> onGuidelineSourceAvailableCallback)
    {
        GetGuidelineSource(new GuidelineSourceRequest(guidelineId, onGuidelineSourceAvailableCallback));
    }

    private void GetGuidelineSource(GuidelineSourceRequest request)
    {
        // A request without a callback is logged and dropped before it can occupy the in-flight
        // slot, since its answer would have no receiver.
        if (request.callback == null)
        {
            Logger.LogError("GetDocumentXml service callback is undefined!\n");
            return;
        }

        if (_currentGuidelineSourceRequest == null)
        {
            // The request is marked current before the requester is called, so an answer delivered
            // synchronously inside Request still finds it in OnGuidelineSourceAvailable.
            _currentGuidelineSourceRequest = request;
            _guidelineSourceRequester.Request(request.guidelineId, OnGuidelineSourceAvailable);
        }
        else
        {
            // While another request is in flight, the new one waits. For calls with ids A, B and C
            // in a row, A is sent at once, and B and then C are sent only as each earlier answer
            // arrives.
            _pendingGuidelineSourceRequests.Enqueue(request);
        }
    }

    private void OnGuidelineSourceAvailable(string content)
    {
        // Every answer is attributed to the current request, so the requester has to answer each
        // call exactly once and in order for each callback to receive its own content.
        if (_currentGuidelineSourceRequest != null)
        {
            // The callback runs while the slot is still occupied. A GetGuidelineSource call made
            // from inside it is therefore queued rather than sent, then dequeued right after the
            // slot is cleared.
            _currentGuidelineSourceRequest.callback?.Invoke(content);
            _currentGuidelineSourceRequest = null;

            // Dequeuing re-enters GetGuidelineSource, which sends the next request at once because
            // the slot was just cleared.
            if (_pendingGuidelineSourceRequests.Count > 0)
            {
                GetGuidelineSource(_pendingGuidelineSourceRequests.Dequeue());
            }
        }
        else
        {
            // An answer arriving with no request in flight has no receiver and is only logged.
            Logger.LogError("OnGuidelineSourceAvailable callback is undefined!\n");
        }
    }

    /// <summary>
    /// Manages the answer of the webservice setUserSetting
    /// </summary>
    /// <param name="response"> Web client response </param>
    public void OnUserSettingAvailable(IHttpResponse response)
    {
        // Only a completed response is parsed; any other status is logged and the stored callback
        // is not invoked.
        if (response.StatusDone)
        {
            // With XmlResolver set to null, the parser does not fetch external DTDs or entities
            // referenced by the response.
            XmlDocument userSettingXmlDocument = new XmlDocument { XmlResolver = null };
            try
            {
                userSettingXmlDocument.LoadXml(response.Text);

                Debug.Log("User settings had been received. Response = " + response.Text);

                // The callback runs inside the try block, so an exception it throws is logged as
                // an invalid XML error rather than propagating.
                m_onUserSettingAvailableCallback.Invoke(userSettingXmlDocument);
            }
            catch (Exception e)
            {
                Logger.LogError("Invalid setUserSetting xml file! Exception : " + e + "\n");
            }
        }
        else
        {
            Logger.LogError("Error requesting user settings");
        }
    }
    /// <summary>
    /// Request folders for user files
    /// </summary>
    /// <param name="onUserGuidelineFoldersAvailableCallback"> Callback executed after service respond </param>
    public void GetUserGuidelineFolders(Action<List<IFolderItem>> onUserGuidelineFoldersAvailableCallback)
    {
        if (null == onUserGuidelineFoldersAvailableCallback)
        {
            Logger.LogError("GetUserGuidelineFolders callback is undefined!\n");
            return;
        }

        try
        {
            // Personal folders are requested with the request type as the only criterion, unlike
            // the catalog folder lookups, which add document and session filters.
            var dictionary = new Dictionary<ElementFilter.FilterCategory, List<string>>
            {
                { ElementFilter.FilterCategory.REQUEST_TYPE, new List<string> { FolderItemRequestType.Personal.ToString() } },
            };

            IFolderItemFilter filter = _folderFilterFactory.Create(dictionary);
            // The wrapper drops the second list the requester provides and forwards only the
            // folders. A null list is logged as a warning but still passed on, so the callback has
            // to accept null.
            _folderListRequester.Request(filter, (List<IFolderItem> folderItems, List<string> list) =>
            {
                if (folderItems is null)
                {
                    Logger.LogWarning("No personal folders item received.");
                }

                onUserGuidelineFoldersAvailableCallback(folderItems);
            });
        }
        catch (Exception e)
        {
            Logger.LogError("Failed to get user guideline folders.\n" + e.Message + "\n" + e.StackTrace);
            // Indicates that the service is not available
            onUserGuidelineFoldersAvailableCallback(null);
        }
    }

    /// <summary>
    /// Gets visual element themes
    /// </summary>
    public void GetVisualElementThemes(List<string> visualElementThemesId,
        System.Action<VO_VisualElementTheme[]> onVisualElementThemesAvailable)
    {
        // Replaces the stored callback; the handler invokes whichever callback is stored when the
        // answer arrives.
        m_onVisualElementThemesAvailableCallback = onVisualElementThemesAvailable;

        StringBuilder resquest = new StringBuilder();
        resquest.Append("?parameters=<array>");
        // Each id is written between id tags inside an array element in the query string. Ids 7
        // and 9 give ?parameters=<array><id>7</id><id>9</id></array>, and an empty list gives an
        // empty array element.
        for (int i = 0; i < visualElementThemesId.Count; i++)
        {
            resquest.Append("<id>" + visualElementThemesId[i] + "</id>");
        }
        resquest.Append("</array>");

        // Sent as a GET, with the whole parameter appended to the themes URI exactly as it was
        // built.
        m_networkManager.SendRequestAsync(m_visualElementThemesListUri + resquest, OnVisualElementThemesAvailable,
            Priority.MEDIUM, MethodType.GET);
    }

    private void OnVisualElementThemesAvailable(IHttpResponse response)
    {
        // Failed or empty responses are logged with the request URI, and the callback is not
        // invoked.
        if (response.StatusDone && !string.IsNullOrEmpty(response.Text))
        {
            XmlDocument themesXmlDocument = new XmlDocument { XmlResolver = null };
            themesXmlDocument.LoadXml(response.Text);

            // ChildNodes[1] is the node after the first one, which is the root element when the
            // response starts with an XML declaration. Its inner XML is the list of themes without
            // the response's own root.
            string dataToDeserialize = themesXmlDocument.ChildNodes[1].InnerXml;

            // An empty root means no themes and is reported to the callback as null rather than as
            // an empty array.
            if (string.IsNullOrEmpty(dataToDeserialize))
            {
                m_onVisualElementThemesAvailableCallback(null);
                return;
            }

            // Remark: Hack
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
            // The raw theme entries are wrapped in a root named after the
            // VO_VisualElementTheme_Array type and an inner array element. This matches the
            // default root name XmlSerializer expects for that type, so the fragment can be
            // deserialized.
            xmlTextWriter.WriteStartElement("VO_VisualElementTheme_Array");
            xmlTextWriter.WriteStartElement("array");
            xmlTextWriter.WriteRaw(dataToDeserialize);
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.Flush();
            StringReader stringReader = new StringReader(stringWriter.ToString());

            // LoadXml and Deserialize are not inside a try block in this handler, so malformed XML
            // throws out of it without invoking the callback.
            XmlSerializer serializer = new XmlSerializer(typeof(VO_VisualElementTheme_Array));
            VO_VisualElementTheme_Array themesArray = (VO_VisualElementTheme_Array)serializer.Deserialize(stringReader);
            if (null != themesArray)
            {
                // The array's values are copied, in the dictionary's enumeration order, into a new
                // array sized to its count.
                VO_VisualElementTheme[] themes = new VO_VisualElementTheme[themesArray.array.Count];
                themesArray.array.Values.CopyTo(themes, 0);

                // Continue process method
                m_onVisualElementThemesAvailableCallback(themes);
            }
            else
            {
                Logger.LogError("Visual element theme array is undefined!\n");
            }
        }
        else
        {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
        }
    }

    /// <summary>
    /// Get all store component folders
    /// </summary>
    public void GetStoreComponentFolders(Action<List<IFolderItem>> onStoreComponentFoldersAvailable)
    {
        if (null == onStoreComponentFoldersAvailable)
        {
            Logger.LogError("GetStoreComponentFolders callback is undefined!\n");
            return;
        }

        try
        {
            // Store component folders are always filtered by the document's market, root folder
            // and brand ids, whatever the session version. The session element is then added as in
            // the item lookups.
            var dictionary = new Dictionary<ElementFilter.FilterCategory, List<string>>
            {
                { ElementFilter.FilterCategory.MARKET_IDS, SceneManager.GetInstance().DocumentMarketIdList },
                { ElementFilter.FilterCategory.ROOTFOLDER_IDS, SceneManager.GetInstance().DocumentLinkedFolderIdList },
                { ElementFilter.FilterCategory.BRAND_IDS, SceneManager.GetInstance().DocumentLinkedBrandIdList },
                { ElementFilter.FilterCategory.TYPES, new List<string> { _itemTypes.StoreComponent.Name } },
                { ElementFilter.FilterCategory.IS_ENABLED, new List<string> { "true" } },
                { ElementFilter.FilterCategory.IS_ARCHIVED, new List<string> { "false" } },
                { ElementFilter.FilterCategory.REQUEST_TYPE, new List<string> { FolderItemRequestType.Catalog.ToString() } },
            };
            if (_sessionInfo.Value.GuidelineContext)
            {
                dictionary.Add(ElementFilter.FilterCategory.GUIDELINE_ID, new List<string> { _sessionInfo.Value.ElementId });
            }
            else
            {
                dictionary.Add(ElementFilter.FilterCategory.COMPOSITE3D_ID, new List<string> { _sessionInfo.Value.ElementId });
            }

            IFolderItemFilter filter = _folderFilterFactory.Create(dictionary);
            _folderListRequester.Request(filter, (List<IFolderItem> folderItems, List<string> list) =>
            {
                if (folderItems is null)
                {
                    Logger.LogWarning("No store component folder item received.");
                }

                onStoreComponentFoldersAvailable(folderItems);
            });
        }
        catch (Exception e)
        {
            Logger.LogError("Failed to get store component folders.\n" + e.Message + "\n" + e.StackTrace);
            // Indicates that the service is not available
            onStoreComponentFoldersAvailable(null);
        }
    }

    /// <summary>
    /// Request all folders
    /// </summary>
    /// <param name="onCatalogFoldersAvailable"> Callback executed after service respond </param>
    public void GetCatalogFolders(Action<List<IFolderItem>> onCatalogFoldersAvailable)
    {
        if (null == onCatalogFoldersAvailable)
        {
            Logger.LogError("GetCatalogFolders callback is undefined!\n");
            return;
        }

        try
        {
            // Catalog folders use the same document filters as store component folders but list
            // every used item type except StoreComponent.
            var dictionary = new Dictionary<ElementFilter.FilterCategory, List<string>>
            {
                { ElementFilter.FilterCategory.MARKET_IDS, SceneManager.GetInstance().DocumentMarketIdList },
                { ElementFilter.FilterCategory.ROOTFOLDER_IDS, SceneManager.GetInstance().DocumentLinkedFolderIdList },
                { ElementFilter.FilterCategory.BRAND_IDS, SceneManager.GetInstance().DocumentLinkedBrandIdList },
                { ElementFilter.FilterCategory.TYPES, _itemTypes.All.Except(new List<IItemType> { _itemTypes.StoreComponent }).Where(i => i.IsUsed).Select(i => i.Name).ToList() },
                { ElementFilter.FilterCategory.IS_ENABLED, new List<string> { "true" } },
                { ElementFilter.FilterCategory.IS_ARCHIVED, new List<string> { "false" } },
                { ElementFilter.FilterCategory.REQUEST_TYPE, new List<string> { FolderItemRequestType.Catalog.ToString() } },
            };
            if (_sessionInfo.Value.GuidelineContext)
            {
                dictionary.Add(ElementFilter.FilterCategory.GUIDELINE_ID, new List<string> { _sessionInfo.Value.ElementId });
            }
            else
            {
                dictionary.Add(ElementFilter.FilterCategory.COMPOSITE3D_ID, new List<string> { _sessionInfo.Value.ElementId });
            }

            IFolderItemFilter filter = _folderFilterFactory.Create(dictionary);
            _folderListRequester.Request(filter, (List<IFolderItem> folderItems, List<string> list) =>
            {
                if (folderItems is null)
                {
                    // A null folder list is logged through Logger.Log here rather than as a
                    // warning, then forwarded as null.
                    Logger.Log("No folder item received.", null);
                }

                onCatalogFoldersAvailable(folderItems);
            });
        }
        catch (Exception e)
        {
            Debug.LogWarning("Could not request catalog folders.\n" + e.Message);
            // Indicates that the service is not available
            onCatalogFoldersAvailable(null);
        }
    }

    /// <summary>
    /// Builds one turnover filter per zone from the caller's filter and asks the server for each
    /// zone's turnover percentage; the answer arrives through OnTurnoverPerZoneAvailable.
    /// </summary>
    public void GetTurnoverPerZone(SerializableDictionary<int, List<string>> zonesItems,
        Turnover_Data_Filter_VO userFilter, Action<List<float>> callback)
    {
        m_onTurnoverPercentAvailableCallback = callback;

        SerializableDictionary<int, Turnover_Data_Filter_VO> requestFilter = new SerializableDictionary<int, Turnover_Data_Filter_VO>();

        foreach (KeyValuePair<int, List<string>> pair in zonesItems)
        {
            // Zones with an empty item list are left out of the request, so the server sees only
            // zones that have items.
            if (pair.Value.Count != 0)
            {
                // Each zone gets its own filter built from userFilter, with referenceCode replaced
                // by the zone's item codes keyed from 0. Zone 3 with items X and Y yields a filter
                // holding {0: X, 1: Y} under key 3.
                Turnover_Data_Filter_VO tempFilter = new Turnover_Data_Filter_VO(userFilter);
                List<string> referenceCodes = pair.Value;

                tempFilter.referenceCode = new SerializableDictionary<int, string>();
                if (null != referenceCodes)
                {
                    for (int i = 0; i < referenceCodes.Count; i++)
                    {
                        tempFilter.referenceCode.Add(i, referenceCodes[i]);
                    }
                }
                requestFilter.Add(pair.Key, tempFilter);
            }
        }

        // The zone dictionary is serialized with the root element named zones instead of the
        // type's default name.
        XmlSerializer serializer = new XmlSerializer(typeof(SerializableDictionary<int, Turnover_Data_Filter_VO>),
            new XmlRootAttribute("zones"));
        StringBuilder sb = new StringBuilder();
        // No XML declaration is written. Mapping the empty prefix to the empty namespace keeps
        // XmlSerializer from adding its default xsi and xsd declarations to the root.
        XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true });

        XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
        ns.Add(string.Empty, string.Empty);
        serializer.Serialize(writer, requestFilter, ns);

        // The XML is URL-escaped as UTF-8 and posted as the parameters field of a form body.
        string content = "parameters=" + WWW.EscapeURL(sb.ToString(), Encoding.UTF8);

        byte[] data = Encoding.UTF8.GetBytes(content);

        m_networkManager.SendRequestAsync(m_turnoverPercentagePerZoneUri, OnTurnoverPerZoneAvailable,
            Priority.MEDIUM, MethodType.POST, data);
    }

    private void OnTurnoverPerZoneAvailable(IHttpResponse response)
    {
        if (response.StatusDone)
        {
            // A completed response with an empty body still invokes the callback, with an empty
            // list, while a failed status invokes nothing.
            List<float> turnoverPercentages = new List<float>();
            if (!string.IsNullOrEmpty(response.Text))
            {
                StringReader stringReader = new StringReader(response.Text);
                XmlTextReader reader = new XmlTextReader(stringReader);
                reader.XmlResolver = null;

                while (reader.Read())
                {
                    // Percentages are collected in document order from every element named item,
                    // compared without case, that carries a non-empty key attribute. The key is
                    // used only in log messages, so list positions, not zone keys, link results to
                    // zones.
                    if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower().Equals("item"))
                    {
                        string key = reader.GetAttribute("key");
                        if (!string.IsNullOrEmpty(key))
                        {
                            // ReadString returns the element's text content. Values that
                            // float.TryParse rejects are logged and skipped, so a skipped entry
                            // shifts every later percentage one place earlier in the list.
                            string turnoverPercentValue = reader.ReadString();
                            float turnoverPercent = 0.0f;
                            if (float.TryParse(turnoverPercentValue, out turnoverPercent))
                            {
                                turnoverPercentages.Add(turnoverPercent);
                            }
                            else
                            {
                                Logger.LogError("Unable to read zone : " + key + " percent : " + turnoverPercentValue + "\n");
                            }
                        }
                        else
                        {
                            Logger.LogError("Unable to read zone id in item key attribute!\n");
                        }
                    }
                }
            }

            // Continue process method
            m_onTurnoverPercentAvailableCallback(turnoverPercentages);
        }
        else
        {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
        }
    }

    /// <summary>
    /// Requests items turnover colors for gradient
    /// </summary>
    public void GetItemsTurnoverColors(List<string> itemsCode1,
        Turnover_Data_Filter_VO userFilter,
        System.Action<Dictionary<string, Color>> onItemsTurnoverColorsAvailable)
    {
        m_onItemsTurnoverColorsAvailableCallback = onItemsTurnoverColorsAvailable;

        // The caller's filter object is changed in place: its referenceCode is replaced by the
        // item codes keyed from 0, or left empty when itemsCode1 is null.
        userFilter.referenceCode = new SerializableDictionary<int, string>();
        if (null != itemsCode1)
        {
            for (int i = 0; i < itemsCode1.Count; i++)
            {
                userFilter.referenceCode.Add(i, itemsCode1[i]);
            }
        }

        // Serialized with default settings, so the text starts with a declaration and the root
        // carries namespace declarations. Only the root's children are kept, re-wrapped in a
        // filter element with a type attribute.
        XmlSerializer filterSerializer = new XmlSerializer(typeof(Turnover_Data_Filter_VO));
        StringWriter filterWriter = new StringWriter();
        filterSerializer.Serialize(filterWriter, userFilter);
        XmlDocument filterDocument = new XmlDocument();
        filterDocument.LoadXml(filterWriter.ToString());

        // Remove the root node
        string content = "parameters=" +
            WWW.EscapeURL("<filter type=\"Turnover_Data_Filter_VO\">" + filterDocument.FirstChild.NextSibling.InnerXml + "</filter>",
            Encoding.UTF8);
        byte[] data = Encoding.UTF8.GetBytes(content);

        // Posted as a URL-escaped parameters field; the answer is handled by
        // OnItemsTurnoverColorsAvailable.
        m_networkManager.SendRequestAsync(m_turnoverColorUri, OnItemsTurnoverColorsAvailable, Priority.MEDIUM,
            MethodType.POST, data);
    }

    private void OnItemsTurnoverColorsAvailable(IHttpResponse response)
    {
        // The result dictionary is created up front, so the callback receives a dictionary on
        // every path. It is empty when the request fails and can be partly filled when an entry
        // fails to parse.
        Dictionary<string, Color> itemsTurnoverColors = new Dictionary<string, Color>();

        if (response.StatusDone)
        {
            if (!string.IsNullOrEmpty(response.Text))
            {
                try
                {
                    // Every ampersand in the response is escaped before parsing, so raw ampersands
                    // in item keys do not make LoadXml throw.
                    XmlDocument turnoverColorXmlDocument = new XmlDocument { XmlResolver = null };

                    // save as - duplication of images when renaming - filter gradient/map/entry/@key
                    // fix:  We need to change the xml's ampersands by encoding version : "&amp;"
                    turnoverColorXmlDocument.LoadXml(response.Text.Replace("&", "&amp;"));

                    string dataToDeserialize = turnoverColorXmlDocument.ChildNodes[1].InnerXml;

                    if (!string.IsNullOrEmpty(dataToDeserialize))
                    {
                        // Remark: Hack
                        StringWriter stringWriter = new StringWriter();
                        XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
                        // Only a single Turnover_Gradient_VO root is added around the raw entries,
                        // with no inner array element as the list handlers use.
                        xmlTextWriter.WriteStartElement("Turnover_Gradient_VO");
                        xmlTextWriter.WriteRaw(dataToDeserialize);
                        xmlTextWriter.WriteEndElement();
                        xmlTextWriter.Flush();
                        StringReader stringReader = new StringReader(stringWriter.ToString());

                        XmlSerializer serializer = new XmlSerializer(typeof(Turnover_Gradient_VO));

                        try
                        {
                            Turnover_Gradient_VO turnoverGradient = (Turnover_Gradient_VO)serializer.Deserialize(stringReader);
                            // A null gradient, or a gradient without a map, yields no entries and
                            // an error log.
                            if (null != turnoverGradient && null != turnoverGradient.map)
                            {
                                foreach (KeyValuePair<string, SerializableDictionary<string, uint>> pair in turnoverGradient.map)
                                {
                                    string itemCode = pair.Key;
                                    // Each map entry is keyed by item code and holds a dictionary
                                    // whose value entry is a packed RGB integer. An absent value
                                    // entry or a repeated item code throws; the inner catch logs
                                    // it after earlier entries are already in the result.
                                    uint colorLabel = pair.Value["value"];
                                    itemsTurnoverColors.Add(itemCode, LORREDOR.Utils.MiscUtils.ParseRGBColorInteger(colorLabel));
                                }
                            }
                            else
                            {
                                Logger.LogError("All requested ids are unavailable!\n");
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.LogError("Error while deserializing Turnover_Gradient_VO. Exception : " + e + "\n");
                        }
                    }
                    else
                    {
                        Logger.LogError("Turnover_Gradient_VO is empty!\n");
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError("OnItemsTurnoverColorsAvailable exception : " + e + "\n");
                }
            }
        }
        else
        {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
        }

        // Continue process method
        if (null != m_onItemsTurnoverColorsAvailableCallback)
        {
            // This handler checks the stored callback for null and runs it on every path,
            // including failed requests.
            m_onItemsTurnoverColorsAvailableCallback(itemsTurnoverColors);
        }
    }

    /// <summary>
    /// Requests all markets
    /// </summary>
    public void GetAllMarketsList(System.Action<VO_Market[]> callback)
    {
        // Markets are requested with LOW priority as a GET without parameters.
        m_onAllMarketsListAvailableCallback = callback;
        m_networkManager.SendRequestAsync(
            m_allMarketsListUri,
            OnAllMarketsListAvailable,
            Priority.LOW,
            MethodType.GET);
    }

    private void OnAllMarketsListAvailable(IHttpResponse response)
    {
        // The callback runs only when at least one market is deserialized. Failed, empty or
        // malformed answers are logged, and the caller is not called back.
        if (response.StatusDone)
        {
            XmlDocument itemsXmlDocument = new XmlDocument { XmlResolver = null };

            try
            {
                itemsXmlDocument.LoadXml(response.Text);

                string dataToDeserialize = itemsXmlDocument.ChildNodes[1].InnerXml;

                if (!string.IsNullOrEmpty(dataToDeserialize))
                {
                    // Remark: Hack
                    StringWriter stringWriter = new StringWriter();
                    XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
                    // Wrapped like the theme list, in a VO_Market_Array root and an inner array
                    // element, so the serializer can read the raw market entries.
                    xmlTextWriter.WriteStartElement("VO_Market_Array");
                    xmlTextWriter.WriteStartElement("array");
                    xmlTextWriter.WriteRaw(dataToDeserialize);
                    xmlTextWriter.WriteEndElement();
                    xmlTextWriter.WriteEndElement();
                    xmlTextWriter.Flush();
                    StringReader stringReader = new StringReader(stringWriter.ToString());

                    XmlSerializer serializer = new XmlSerializer(typeof(VO_Market_Array));

                    try
                    {
                        VO_Market_Array voMarketArray = (VO_Market_Array)serializer.Deserialize(stringReader);
                        if (null != voMarketArray && null != voMarketArray.array && voMarketArray.array.Count > 0)
                        {
                            VO_Market[] markets = new VO_Market[voMarketArray.array.Count];
                            voMarketArray.array.Values.CopyTo(markets, 0);
                            m_onAllMarketsListAvailableCallback(markets);
                        }
                        else
                        {
                            Logger.LogError("All requested ids are unavailable!\n");
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("Error while deserializing VO_Market_Array. Exception : " + e + "\n");
                    }
                }
                else
                {
                    Logger.LogError("items list is empty!\n");
                }
            }
            catch (Exception e)
            {
                Logger.LogError("OnAllMarketsListAvailable exception : " + e + "\n");
            }
        }
        else
        {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
        }
    }

    /// <summary>
    /// Requests all enabled and not archived turnover datasets
    /// </summary>
    public void GetTurnoverDatasets(Action<List<IElement>, List<string>> callback)
    {
        // Only elements of type turnoverDataset are searched, keyed 0 in the type dictionary. The
        // filter goes through the VO_Search overload of RequestSearch, so SearchService.getList
        // must already have been set by Awake.
        var searchCriteria = new Turnover_Dataset_Filter_VO
        {
            type = new SerializableDictionary<int, string>() { { 0, "turnoverDataset" } },
            // Only need good turnover dataset element which are both enabled and not archived
            IsEnabled = true,
            IsArchived = false,
        };

        RequestSearch(SearchService.getList, searchCriteria, callback);
    }

    /// <summary>
    /// Requests turnover datasets with a filter on the document market ids
    /// </summary>
    public void GetTurnoverDatasetsMarketIdFiltered(Action<List<IElement>, List<string>> callback)
    {
        // Same search as GetTurnoverDatasets, with the document's market id dictionary from
        // SceneManager added as marketId.
        var searchCriteria = new Turnover_Dataset_Filter_VO
        {
            type = new SerializableDictionary<int, string>() { { 0, "turnoverDataset" } },
            // Only need good turnover dataset element which are both enabled and not archived
            IsEnabled = true,
            IsArchived = false,
            marketId = SceneManager.GetInstance().DocumentMarketIdDictionary,
        };

        RequestSearch(SearchService.getList, searchCriteria, callback);
    }

    /// <summary>
    /// Requests segmentation values
    /// </summary>
    public void GetSegmentationValues(string segmentation, Turnover_Data_Filter_VO dataFilter,
        Action<SerializableDictionary<string, string>> callback)
    {
        // This callback field is shared with GetSegmentationValuesTurnoverImport, and both route
        // answers to OnSegmentationValuesAvailable. A call of either therefore replaces the
        // callback waiting for the other.
        m_onTurnoverSegmentationValuesAvailableCallback = callback;

        StringBuilder request = new StringBuilder();
        // The StringWriter writes into the StringBuilder, so request holds the serialized filter.
        // The empty namespace mapping removes the xsi and xsd declarations, but the XML
        // declaration is still written.
        StringWriter filterWriter = new StringWriter(request);
        XmlSerializer filterSerializer = new XmlSerializer(typeof(Turnover_Data_Filter_VO));
        XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
        ns.Add("", "");
        filterSerializer.Serialize(filterWriter, dataFilter, ns);

        XmlDocument filterDocument = new XmlDocument();
        // The loaded document has the declaration as its first child and the filter root as its
        // next sibling. The root's children are re-wrapped below under a root with a type
        // attribute.
        filterDocument.LoadXml(request.ToString());

        filterWriter.Close();
        filterWriter.Dispose();

        // Remove the root node
        string innerRequest = "<Turnover_Data_Filter_VO type=\"Turnover_Data_Filter_VO\">" +
            filterDocument.FirstChild.NextSibling.InnerXml + "</Turnover_Data_Filter_VO>";
        // The filter and the segmentation name go into the query string inside a data element.
        // Segmentation S gives ?parameters=<data><Turnover_Data_Filter_VO
        // type=...>...</Turnover_Data_Filter_VO><segmentation>S</segmentation></data>.
        string completeRequest = m_getSegmentationValuesUri + "?parameters=<data>" + innerRequest + "<segmentation>" +
            segmentation + "</segmentation></data>";

        // Sent as a GET, so the whole filter travels in the URL; the answer goes to
        // OnSegmentationValuesAvailable.
        m_networkManager.SendRequestAsync(completeRequest, OnSegmentationValuesAvailable, Priority.LOW, MethodType.GET);
    }

    /// <summary>
    /// Serializes a data filter without namespace declarations and returns a document whose first
    /// child is the XML declaration and whose next sibling is the filter root. The XmlDocument
    /// overloads of GetTurnoverFilteredPeriods and GetSegmentationValuesTurnoverImport reach the
    /// root's children through that same FirstChild.NextSibling step.
    /// </summary>
    public static XmlDocument GetDataFilterXmlDocument(Turnover_Data_Filter_VO dataFilter)
    {
        StringBuilder request = new StringBuilder();
        StringWriter filterWriter = new StringWriter(request);
        XmlSerializer filterSerializer = new XmlSerializer(typeof(Turnover_Data_Filter_VO));
        XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
        ns.Add("", "");
        filterSerializer.Serialize(filterWriter, dataFilter, ns);

        XmlDocument filterDocument = new XmlDocument();
        filterDocument.LoadXml(request.ToString());

        filterWriter.Close();
        filterWriter.Dispose();

        return filterDocument;
    }

    /// <summary>
    /// Adds string items for one segmentation to the filter document, creating the segmentation
    /// element and the named child when they are absent. It returns the same document instance it
    /// was given, modified in place.
    /// </summary>
    public static XmlDocument AddSegmentationValuesToDataFilter(XmlDocument dataFilterXmlDocument,
        List<string> segmentationValues, string segmentationName)
    {
        XmlDocument dataFilter = dataFilterXmlDocument;
        // The // path finds the first segmentation element anywhere in the document; when there is
        // none, one is appended to the document root.
        XmlNode dataSegmentationNode = dataFilter.SelectSingleNode("//segmentation");

        if (dataSegmentationNode == null)
        {
            dataSegmentationNode = dataFilter.CreateElement("segmentation");
            dataFilter.DocumentElement.AppendChild(dataSegmentationNode);
        }

        bool segIsAppend = false;

        // This path also starts with //, so it matches the first element with that name anywhere
        // in the document, not only under the segmentation element found above.
        XmlNode segmentationName_node = dataSegmentationNode.SelectSingleNode("//" + segmentationName);
        if (segmentationName_node == null)
        {
            segmentationName_node = dataFilter.CreateElement(segmentationName);
            segIsAppend = true;
        }

        // A key attribute holding the segmentation name is appended even when the element already
        // existed. XmlAttributeCollection.Append replaces an attribute of the same name, so
        // repeated calls leave a single key.
        XmlAttribute _att = dataFilter.CreateAttribute("key");
        _att.Value = segmentationName;
        segmentationName_node.Attributes.Append(_att);

        // New items get type string and keys counting from 0 in the order of segmentationValues.
        int i = 0;
        foreach (var item in segmentationValues)
        {
            XmlNode tmpItem = dataFilter.CreateElement("item");
            XmlAttribute tmp_att = dataFilter.CreateAttribute("type");
            tmp_att.Value = "string";
            tmpItem.Attributes.Append(tmp_att);

            tmp_att = dataFilter.CreateAttribute("key");
            tmp_att.Value = i.ToString();
            i++;

            tmpItem.Attributes.Append(tmp_att);

            // InnerText stores the CDATA markers as ordinary text, which is escaped when the
            // document is written. RemoveSegmentationValuesFromDataFilter compares against this
            // same wrapped string, so both methods have to keep the same format.
            tmpItem.InnerText = "<![CDATA[" + item + "]]>";
            segmentationName_node.AppendChild(tmpItem);
        }

        // A newly created element is attached only after its items are added. An existing element
        // has its new items appended after its old ones, so keys restart from 0 across all
        // children: old items keyed 0 and 1 plus a new item keyed 0 become 0, 1 and 2.
        if (segIsAppend)
        {
            dataSegmentationNode.AppendChild(segmentationName_node);
        }
        else
        {
            i = 0;
            foreach (XmlElement item in segmentationName_node.ChildNodes)
            {
                XmlAttribute tmp_att = item.Attributes?["key"];
                if (tmp_att != null)
                {
                    tmp_att.Value = i.ToString();
                    i++;
                }
            }
        }

        return dataFilter;
    }

    /// <summary>
    /// With valueToDelete set, removes only the first item of the named segmentation whose text
    /// equals the value wrapped in CDATA markers; with null or empty, removes every item. Remaining
    /// keys are not renumbered, so removing the middle of 0, 1 and 2 leaves 0 and 2.
    /// </summary>
    public static XmlDocument RemoveSegmentationValuesFromDataFilter(XmlDocument dataFilterXmlDocument,
        string segmentationName, string valueToDelete = null)
    {
        XmlNodeList nodeList = dataFilterXmlDocument.SelectNodes("//" + segmentationName + "/item");
        if (!string.IsNullOrEmpty(valueToDelete))
        {
            foreach (XmlNode item in nodeList)
            {
                if (item.InnerText == "<![CDATA[" + valueToDelete + "]]>")
                {
                    item.ParentNode.RemoveChild(item);
                    break;
                }
            }
        }
        else
        {
            foreach (XmlNode item in nodeList)
            {
                item.ParentNode.RemoveChild(item);
            }
        }

        return dataFilterXmlDocument;
    }

    /// <summary>
    /// Builds the segmentation value request from a prepared filter document, such as one from
    /// GetDataFilterXmlDocument, with the field name in CDATA, and routes the answer to
    /// OnSegmentationValuesAvailable.
    /// </summary>
    public void GetSegmentationValuesTurnoverImport(XmlDocument doc, string granularityName,
        Action<SerializableDictionary<string, string>> callback)
    {
        m_onTurnoverSegmentationValuesAvailableCallback = callback;

        // doc has to have its filter root as the sibling after its first child, as a document with
        // an XML declaration does. The root's children are re-wrapped in a filter element with a
        // type attribute.
        string innerRequest = "<filter type=\"Turnover_Data_Filter_VO\">" +
            doc.FirstChild.NextSibling.InnerXml + "</filter><field type=\"string\"><![CDATA[" + granularityName + "]]></field>";
        string completeRequest = m_getSegmentationValuesUri + "?parameters=<data>" + innerRequest + "</data>";
        // The pattern is anchored at the start, so it removes a leading tag only when the string
        // begins with <. Then &amp; becomes %26, the URL escape for &, so a literal ampersand is
        // not read as a query separator. Finally &lt; and &gt; become angle brackets again,
        // restoring the CDATA markers that AddSegmentationValuesToDataFilter stored as text.
        completeRequest = Regex.Replace(completeRequest, @"^<.*?>", "").Replace("&amp;", "%26").Replace("&lt;", "<")
            .Replace("&gt;", ">");

        m_networkManager.SendRequestAsync(completeRequest, OnSegmentationValuesAvailable, Priority.LOW, MethodType.GET);
    }

    private void OnSegmentationValuesAvailable(IHttpResponse response)
    {
        // segmentationValues stays null unless a non-empty array is deserialized. The stored
        // callback is invoked on every path, so callers receive null for any failure.
        SerializableDictionary<string, string> segmentationValues = null;

        if (response.StatusDone)
        {
            if (!string.IsNullOrEmpty(response.Text))
            {
                try
                {
                    XmlDocument turnoverSegmentationValuesXmlDocument = new XmlDocument { XmlResolver = null };
                    turnoverSegmentationValuesXmlDocument.LoadXml(response.Text);

                    string dataToDeserialize = turnoverSegmentationValuesXmlDocument.ChildNodes[1].InnerXml;

                    if (!string.IsNullOrEmpty(dataToDeserialize))
                    {
                        // Remark: Hack
                        StringWriter stringWriter = new StringWriter();
                        XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
                        xmlTextWriter.WriteStartElement("Turnover_Segmentation_Array_VO");
                        xmlTextWriter.WriteStartElement("array");
                        xmlTextWriter.WriteRaw(dataToDeserialize);
                        xmlTextWriter.WriteEndElement();
                        xmlTextWriter.WriteEndElement();
                        xmlTextWriter.Flush();
                        StringReader stringReader = new StringReader(stringWriter.ToString());

                        XmlSerializer serializer = new XmlSerializer(typeof(Turnover_Segmentation_Array_VO));
                        try
                        {
                            Turnover_Segmentation_Array_VO turnoverSegmentationArray =
                                serializer.Deserialize(stringReader) as Turnover_Segmentation_Array_VO;
                            if (null != turnoverSegmentationArray && null != turnoverSegmentationArray.array
                                && turnoverSegmentationArray.array.Count > 0)
                            {
                                segmentationValues = turnoverSegmentationArray.array;
                            }
                            else
                            {
                                Logger.LogError("All requested ids are unavailable!\n");
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.LogError("Error while deserializing Turnover_Segmentation_Array_VO. Exception : " + e
                                + "\n");

                            // The raw response text is logged with its URI to show what could not
                            // be deserialized.
                            Debug.LogError(response.RequestURI + " :\n" + response.Text);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(e + "\n");
                }
            }
            else
            {
                Logger.LogError("OnSegmentationValuesAvailable response is empty!\n");
            }
        }
        else
        {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
        }

        m_onTurnoverSegmentationValuesAvailableCallback(segmentationValues);
    }

    /// <summary>
    /// Requests date/turnover for the current query
    /// </summary>
    public void GetTurnoverFilteredPeriods(Turnover_Data_Filter_VO dataFilter,
        Action<SerializableDictionary<int, SerializableDictionary<int, double>>> callback)
    {
        // Shares its callback field and handler with the XmlDocument overload, so the latest call
        // of either decides which callback the next answer reaches.
        m_onTurnoverFilteredPeriodsAvailableCallback = callback;

        // Must manually serialize to xml request, otherwise xml namespaces are widely used on dataFilter root "xmlns:xsi, xmldns:xsd, type" !!
        string filter = null;
        StringBuilder sb = new StringBuilder();
        StringWriter writer = new StringWriter(sb);

        XmlSerializer serializer = new XmlSerializer(typeof(Turnover_Data_Filter_VO));
        XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
        ns.Add("", "");
        serializer.Serialize(writer, dataFilter, ns);

        XmlDocument docFilter = new XmlDocument();
        // Loaded only to strip the declaration and root, as in GetSegmentationValues, before the
        // children are re-wrapped under a root with a type attribute.
        docFilter.LoadXml(sb.ToString());
        writer.Close();
        writer.Dispose();

        // Remove root node
        filter = "<Turnover_Data_Filter_VO type=\"Turnover_Data_Filter_VO\">" +
            docFilter.FirstChild.NextSibling.InnerXml + "</Turnover_Data_Filter_VO>";

        // Unlike the segmentation request, this filter is posted in a form body inside a data
        // element rather than placed in the query string.
        string urlEncodedFilter = "parameters=" + WWW.EscapeURL("<data>" + filter + "</data>");
        byte[] contentData = System.Text.Encoding.UTF8.GetBytes(urlEncodedFilter);

        m_networkManager.SendRequestAsync(m_getTurnoverFilteredPeriods, OnTurnoverFilteredPeriodsAvailable, Priority.LOW,
            MethodType.POST, contentData);
    }

    /// <summary>
    /// Requests date/turnover for the current query
    /// </summary>
    public void GetTurnoverFilteredPeriods(XmlDocument doc,
        Action<SerializableDictionary<int, SerializableDictionary<int, double>>> callback)
    {
        // GET variant that takes a prepared filter document. Its URL gets the same regex and
        // entity replacements as GetSegmentationValuesTurnoverImport.
        m_onTurnoverFilteredPeriodsAvailableCallback = callback;

        string filter = "<filter type=\"Turnover_Data_Filter_VO\">" + doc.FirstChild.NextSibling.InnerXml + "</filter>";
        string completeRequest = m_getTurnoverFilteredPeriods + "?parameters=<data>" + filter + "</data>";
        completeRequest = Regex.Replace(completeRequest, @"^<.*?>", "").Replace("&amp;", "%26").Replace("&lt;", "<")
            .Replace("&gt;", ">");

        m_networkManager.SendRequestAsync(completeRequest, OnTurnoverFilteredPeriodsAvailable, Priority.LOW, MethodType.GET);
    }

    /// <summary>
    /// The callback receives the period dictionary on success. It receives null when the status
    /// fails, the body is empty, the array element is empty or the result is null. When LoadXml or
    /// Deserialize throws, the exception is only logged and the callback is not invoked.
    /// </summary>
    private void OnTurnoverFilteredPeriodsAvailable(IHttpResponse response)
    {
        if (response.StatusDone)
        {
            if (!string.IsNullOrEmpty(response.Text))
            {
                try
                {
                    XmlDocument turnoverPeriodsXmlDocument = new XmlDocument { XmlResolver = null };
                    turnoverPeriodsXmlDocument.LoadXml(response.Text);

                    string dataToDeserialize = turnoverPeriodsXmlDocument.ChildNodes[1].InnerXml;

                    if (!string.IsNullOrEmpty(dataToDeserialize))
                    {
                        // Remark: Hack
                        StringWriter stringWriter = new StringWriter();
                        XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
                        xmlTextWriter.WriteStartElement("Turnover_Period_Array_VO");
                        xmlTextWriter.WriteStartElement("array");
                        xmlTextWriter.WriteRaw(dataToDeserialize);
                        xmlTextWriter.WriteEndElement();
                        xmlTextWriter.WriteEndElement();
                        xmlTextWriter.Flush();
                        StringReader stringReader = new StringReader(stringWriter.ToString());

                        // Remark: Hack end
                        XmlSerializer serializer = new XmlSerializer(typeof(Turnover_Period_Array_VO));

                        try
                        {
                            Turnover_Period_Array_VO periodsArray =
                       serializer.Deserialize(stringReader) as Turnover_Period_Array_VO;
                            if (null != periodsArray)
                            {
                                // The callback runs inside the inner try, so an exception it
                                // throws is logged as a deserialization error.
                                m_onTurnoverFilteredPeriodsAvailableCallback(periodsArray.array);
                            }
                            else
                            {
                                Logger.LogError("Turnover period array is undefined!\n");
                                m_onTurnoverFilteredPeriodsAvailableCallback(null);
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.LogError("Error while deserializing Turnover_Period_Array_VO. Exception : " + e + "\n");
                        }
                    }
                    else
                    {
                        Logger.LogError("OnTurnoverFilteredPeriodsAvailable response XML array is undefined!\n");
                        m_onTurnoverFilteredPeriodsAvailableCallback(null);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(e + "\n");
                }
            }
            else
            {
                Logger.LogError("OnTurnoverFilteredPeriodsAvailable response is empty!\n");
                m_onTurnoverFilteredPeriodsAvailableCallback(null);
            }
        }
        else
        {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
            m_onTurnoverFilteredPeriodsAvailableCallback(null);
        }
    }

    #endregion Public methods

    /// <summary>
    /// Searches request id in the uri to find back the original request and invokes its callback
    /// </summary>
    private void InvokeSearchRequestCallback(string requestUri, List<IElement> voElements, List<string> unavailableElementIds)
    {
        // The id is the text after the last id= in the URI. For U?id=42, the index points at id=,
        // and Substring from index plus 3 yields 42, which int.TryParse accepts.
        int requestIdIndex = requestUri.LastIndexOf("id=");
        int requestId = 0;
        if (int.TryParse(requestUri.Substring(requestIdIndex + 3), out requestId))
        {
            LORREDOR.Displayer.Services.SearchRequest searchRequest = LORREDOR.Displayer.Services.SearchRequest.GetServiceRequest(requestId);
            if (searchRequest != null)
            {
                // Destroy runs only after the callback returns, so the request record is still
                // registered while the callback executes.
                searchRequest.responseCallback(voElements, unavailableElementIds);
                LORREDOR.Displayer.Services.SearchRequest.Destroy(searchRequest);
            }
            else
            {
                Logger.LogError("Unable to find service request with id : " + requestId + "\n");
            }
        }
        else
        {
            Logger.LogError("Unable to parse request id in request uri : " + requestUri + "\n");
        }
    }
}
