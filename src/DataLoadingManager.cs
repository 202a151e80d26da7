/*
 * Loads asset bundles identified by a content checksum from a cache storage, over the network, or
 * cache first with network fallback, and hands each result to every waiting caller. The public
 * GetAssetBundle validates its arguments and records one AssetBundleRequest per checksum; later
 * calls for the same checksum only add their callback. LoadAssetBundle then takes the cache path
 * (TryGetAssetBundleOnCache) or the network path (TryGetAssetBundleByRequest), and both turn bytes
 * into a bundle through the BytesToAb coroutine. Each loading path finishes in
 * EndAssetBundleLoading, which registers the bundle with AssetManager, calls the callbacks and
 * drops the request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class DataLoadingManager : MonoBehaviour
{
    //=====================METHODS & FUNCTIONS=========================================================================

	private delegate void AbLoaded(AssetBundle bundle, string id, string version);
	
	/// <summary>
	/// Chooses which sources are tried for a bundle; a new instance's DefaultLoadingFlag starts as
	/// CACHE_HTTP_SAVE, the first member.
	/// </summary>
	public enum LoadingFlag
    {
        /// <summary>
        /// Cache first, network on a cache miss, and network bytes that built a bundle are written
        /// back to the cache.
        /// </summary>
        CACHE_HTTP_SAVE,
        /// <summary>
        /// Cache first, network on a miss, nothing saved.
        /// </summary>
        CACHE_HTTP,
        /// <summary>
        /// Cache only; a miss ends the load with a null bundle.
        /// </summary>
        CACHE,
        /// <summary>
        /// Network only; the only flag that requires a non-empty url up front.
        /// </summary>
        HTTP
	}

	/// <summary>
	/// Pending load for one checksum: the url and flag of the first caller, plus a multicast
	/// callback that gains one entry per caller asking for the same checksum.
	/// </summary>
	private class AssetBundleRequest
	{
		private readonly LoadingFlag _flag;
		private readonly string _url;

		private Action<AssetBundle, string> _onAvailableCallback;
		public Action<AssetBundle, string> OnAvailableCallback
		{
			get { return _onAvailableCallback; }
			set { _onAvailableCallback = value; }
		}

		public string Url
		{
			get { return _url; }
		}

		public LoadingFlag Flag
		{
			get { return _flag; }
		}
		
		public AssetBundleRequest(Action<AssetBundle, string> onAvailableCallback, string url, LoadingFlag flag)
		{
			OnAvailableCallback = onAvailableCallback;
			_url = url;
			_flag = flag;
		}
	}
	
	//================================================================================================================
	// Singleton
	
	private static DataLoadingManager INSTANCE;
    public static DataLoadingManager Instance {
		get { return INSTANCE; }
	    private set { INSTANCE = value; }
    }

    /// <summary>
    /// Flag used by the public GetAssetBundle; Init switches it to HTTP in production and
    /// sandbox-production environments.
    /// </summary>
    public LoadingFlag DefaultLoadingFlag { get; set; }

    /// <summary>
    /// A second instance logs an error and destroys only this component. The request table is
    /// created only here, so loads must not start before Awake.
    /// </summary>
    public void Awake()
    {
	    if (Instance != null)
	    {
		    Logger.LogError ("DataLoading manager must be a singleton!\n");
		    Destroy (this);
		    return;
	    }

	    Instance = this;
	    _requestedAssetBundles = new Dictionary<string, AssetBundleRequest>();
    }

    public void GetAssetBundle(string model3DId, string assetBundleUrl, string assetBundleChecksum, Action<AssetBundle, string> onAssetBundleAvailableCallback)
    {
        GetAssetBundle(model3DId, assetBundleUrl, assetBundleChecksum, onAssetBundleAvailableCallback, DefaultLoadingFlag);
    }

	/// <summary>
	/// Pending requests keyed by checksum; an entry lives from the first request until
	/// EndAssetBundleLoading removes it.
	/// </summary>
	private Dictionary<string, AssetBundleRequest> _requestedAssetBundles;

	private INetwork _network;

    private void GetAssetBundle(string model3DId, string assetBundleUrl, string assetBundleChecksum, Action<AssetBundle, string> onAssetBundleAvailableCallback, LoadingFlag flag)
    {
        Logger.Log("GetAssetBundle : " + assetBundleUrl, Logger.DebugMask.LOADING);
        // An empty url is rejected here only for HTTP, since the cache flags may find the bundle
        // without one.
        if (string.IsNullOrEmpty(assetBundleUrl) && flag == LoadingFlag.HTTP)
        {
            Logger.LogError("Error : trying to getAssetBundle but url is null, model3DId = '" + model3DId + "'");
            return;
        }
        if (string.IsNullOrEmpty(model3DId))
        {
            Logger.LogError("Error : trying to getAssetBundle but model3DId is null, url = '" + assetBundleUrl + "'");
            return;
        }
        if (onAssetBundleAvailableCallback == null)
        {
            Logger.LogError("Error : Trying to load assetbundle without callback, model3DId = '" + model3DId + "'");
            return;
        }
        if (string.IsNullOrEmpty(assetBundleChecksum))
        {
            Logger.LogError("Error : trying to getAssetBundle but checksum is null, model3DId = '" + model3DId + "' url = '" + assetBundleUrl + "'");
            return;
        }
        
        // A checksum already loading just gains another callback, and this call's url and flag are
        // ignored; e.g. two calls for checksum X before it finishes start one load and get two
        // callbacks.
        if (_requestedAssetBundles.ContainsKey(assetBundleChecksum))
        {
	        AssetBundleRequest request = _requestedAssetBundles[assetBundleChecksum];
            request.OnAvailableCallback += onAssetBundleAvailableCallback;
        }
        else
        {
            _requestedAssetBundles.Add(assetBundleChecksum, new AssetBundleRequest(onAssetBundleAvailableCallback, assetBundleUrl, flag));
            LoadAssetBundle(model3DId, assetBundleUrl, assetBundleChecksum, flag);
        }
    }

	private ICacheStorage _cacheStorage;
	
    /// <summary>
    /// Called by Zenject after creation; a null cache storage is allowed because LoadAssetBundle
    /// then falls back to HTTP.
    /// </summary>
    [Inject, UsedImplicitly]
    private void Init(INetwork network, ICacheStorage fileCacheStorage, ISessionInfo sessionInfo)
    {
	    _network = network;
	    _cacheStorage = fileCacheStorage;

	    if (sessionInfo.Environment == LORREDORUrlParser.EnvironmentType.Production || sessionInfo.Environment == LORREDORUrlParser.EnvironmentType.SandboxProduction)
		    DefaultLoadingFlag = LoadingFlag.HTTP;
    }
	
    private void LoadAssetBundle(string model3DId, string assetBundleUrl, string assetBundleChecksum, LoadingFlag flag)
    {
	    // Without cache storage every flag is treated as HTTP here, though the stored request
	    // keeps its original flag for the later fallback and save decisions.
	    if (_cacheStorage == null)
		    flag = LoadingFlag.HTTP;
	    
	    if (flag == LoadingFlag.CACHE || flag == LoadingFlag.CACHE_HTTP || flag == LoadingFlag.CACHE_HTTP_SAVE)
	        TryGetAssetBundleOnCache(model3DId, assetBundleUrl, assetBundleChecksum);
        else
            TryGetAssetBundleByRequest(model3DId, assetBundleUrl, assetBundleChecksum);
    }
    
    private void TryGetAssetBundleOnCache(string model3DId, string assetBundleUrl, string assetChecksum)
    {
	    Logger.Log("TryGetAssetBundleOnCache : " + model3DId, Logger.DebugMask.LOADING);
	    // A cached entry counts only if its stored version equals the requested checksum; a
	    // missing or stale entry goes down the cache-fail path.
	    if (_cacheStorage.Has(model3DId) && _cacheStorage.MatchesVersion(model3DId, assetChecksum))
	        GetAssetBundleOnCache(model3DId, assetChecksum);
        else
            AssetBundleLoadingOnCacheFail(model3DId, assetBundleUrl, assetChecksum);
    }

    private void GetAssetBundleOnCache(string model3DId, string assetChecksum)
    {
	    // A failing read is routed to OnAbLoadedFromCache with a null bundle, so it is handled
	    // like a corrupt cache entry.
	    try
	    {
		    var data = _cacheStorage.Get(model3DId);
		    StartCoroutine(BytesToAb(data, model3DId, assetChecksum, OnAbLoadedFromCache));
	    }
	    catch (Exception e)
	    {
		    Logger.LogError("AssetBundle file read error!\n" + e);
		    OnAbLoadedFromCache(null, model3DId, assetChecksum);
	    }
    }
    
    /// <summary>
    /// Builds the bundle from bytes asynchronously across frames, then always calls aBLoaded,
    /// passing null if no bundle was produced.
    /// </summary>
    private IEnumerator BytesToAb(byte[] data, string id, string version, AbLoaded aBLoaded)
    {
	    AssetBundle bundle = null;
	    
	    AssetBundleCreateRequest bundleCreateRequest = AssetBundle.LoadFromMemoryAsync(data);
	    yield return bundleCreateRequest;
	    if (bundleCreateRequest != null)
		    bundle = bundleCreateRequest.assetBundle;

	    aBLoaded(bundle, id, version);
    }

    private void OnAbLoadedFromCache(AssetBundle bundle, string model3DId, string assetChecksum)
    {
	    string url = _requestedAssetBundles[assetChecksum].Url;
	    // A cached file that fails to load is deleted so later loads do not reuse it, then the
	    // normal cache-miss fallback applies.
	    if (bundle == null)
	    {
		    _cacheStorage.Delete(model3DId);
		    AssetBundleLoadingOnCacheFail(model3DId, url, assetChecksum);
	    }
	    else
	    {
		    EndAssetBundleLoading(bundle, model3DId, assetChecksum, url);
	    }
    }

	private void TryGetAssetBundleByRequest(string model3DId, string assetBundleUrl, string checksum) 
    {
		Logger.Log("TryGetAssetBundleByRequest : " + model3DId, Logger.DebugMask.LOADING);
		// The local function captures the checksum and id so the network callback can reach the
		// matching request.
		void OnResponseAvailable(IHttpResponse response) { OnAssetBundleResponseAvailable(response, checksum, model3DId); }
		_network.SendRequestAsync(assetBundleUrl, OnResponseAvailable);
    }

    private void OnAssetBundleResponseAvailable(IHttpResponse response, string assetChecksum, string model3DId)
    {
	    Logger.Log("OnAssetBundleResponseAvailable", Logger.DebugMask.LOADING);
	    // Only a done response has its bytes parsed; any other status ends the load with a null
	    // bundle and the response URI.
	    if (response.StatusDone)
	    {
		    StartCoroutine(BytesToAb(response.Bytes, model3DId, assetChecksum, (bundle, id, version) => { OnAbLoadedFromRequest(response.Bytes, bundle, id, version, response.RequestURI); }));
	    }
	    else
	    {
		    Logger.LogError("Error when downloading asset bundle : " + response.RequestURI + "\n");
		    EndAssetBundleLoading(null, model3DId, assetChecksum, response.RequestURI);
	    }
    }

    private void OnAbLoadedFromRequest(byte[] data, AssetBundle bundle, string model3DId, string assetChecksum, string assetBundleUrl)
    {
	    AssetBundleRequest request = _requestedAssetBundles[assetChecksum];
	    
	    // Bytes are stored, keyed by id with the checksum as version, only when they produced a
	    // bundle and the request asked to save; a write failure is logged and the bundle is still
	    // delivered.
	    if (bundle != null && request.Flag == LoadingFlag.CACHE_HTTP_SAVE)
	    {
		    try
		    {
			    _cacheStorage.Set(data, model3DId, assetChecksum);
		    }
		    catch (Exception e)
		    {
			    Logger.LogError("Could not save assetbundle file in cache!\n" + e);
		    }
	    }

	    EndAssetBundleLoading(bundle, model3DId, assetChecksum, assetBundleUrl);
    }

    private void AssetBundleLoadingOnCacheFail(string model3DId, string assetBundleUrl, string assetChecksum)
    {
	    Logger.Log("AssetBundleLoadingOnCacheFail", Logger.DebugMask.LOADING);
	    // Only the two HTTP fallback flags retry over the network; CACHE ends here with a null
	    // bundle.
	    if (_requestedAssetBundles[assetChecksum].Flag == LoadingFlag.CACHE_HTTP ||
	        _requestedAssetBundles[assetChecksum].Flag == LoadingFlag.CACHE_HTTP_SAVE)
            TryGetAssetBundleByRequest(model3DId, assetBundleUrl, assetChecksum);
	    else
		    EndAssetBundleLoading(null, model3DId, assetChecksum, assetBundleUrl);
    }
    
    private void EndAssetBundleLoading(AssetBundle bundle, string model3DId, string assetChecksum, string assetBundleUrl)
    {
	    Logger.Log("EndAssetBundleLoading : " + model3DId, Logger.DebugMask.LOADING);
	    if (bundle == null)
        {
            Logger.LogError("Fail to load AB, Bundle with model3DId : " + model3DId + ", is null !\n");
        }
        
	    // Callbacks are counted before they run, and that count is passed with the bundle, even a
	    // null one, to AssetManager.RegisterAssetBundle.
	    int nbCallback = _requestedAssetBundles[assetChecksum].OnAvailableCallback.GetInvocationList().Length;
	    AssetManager.GetInstance().RegisterAssetBundle(bundle, assetChecksum, nbCallback);
	    
	    _requestedAssetBundles[assetChecksum].OnAvailableCallback(bundle, assetBundleUrl);
	    // Removal comes after the callbacks run, so a later request for this checksum starts a
	    // fresh load.
	    _requestedAssetBundles.Remove(assetChecksum);
	}
}
