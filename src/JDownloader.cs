// downloader with:
// support to read from streaming assets folder
// bundle download progress callback
// caching of textures/bundles
// queue of content to download (optional: only several bundles/textures can be downloaded simultaneously, so the rest is awaiting in queue, see concurrentBundleDownload and concurrentTextureDownload parameters)

using UnityEngine;
using System.Collections;

/// <summary>
/// Coroutine-based downloader with per-URL caching of bundles and textures. It caps how many of
/// each download at once. It relies on a single instance in the scene.
/// </summary>
public class JDownloader : MonoBehaviour
{
    public bool debug = false;

    public string editorRelativePath = "/../../StreamingAssets/";
    public string webRelativePath = "/StreamingAssets/";
    public string exeRelativePath = "/StreamingAssets/";

    public int concurrentBundleDownload = 2;

    //make sure you just have one instance of the downloader
    private static JDownloader onlyInstance;
    /// <summary>
    /// Looked up lazily on first access and kept. When no instance exists it logs and returns null.
    /// </summary>
    public static JDownloader Instance
    {
        get
        {
            if (onlyInstance == null)
            {
                onlyInstance = FindObjectOfType(typeof(JDownloader)) as JDownloader;
                if (onlyInstance == null)
                {
                    Debug.Log("Could not locate a JDownloader object. You have to have exactly one JDownloader in the scene.");
                }
            }
            return onlyInstance;
        }
    }

    System.Collections.ArrayList bundleCache;

    /// <summary>
    /// The caches are created in Awake, so requests made before this object has awoken find no
    /// cache list.
    /// </summary>
    void Awake()
    {
        textureCache = new System.Collections.ArrayList();
        bundleCache = new System.Collections.ArrayList();
    }

    public string StreamingAssetPath
    {
        get
        {
            if (Application.isEditor)
            {
                return "file://" + Application.dataPath + editorRelativePath;
            }
            else
            {
                return "file://" + Application.dataPath + exeRelativePath;
            }
        }
    }

    /// <summary>
    /// request to download a text file from iUrl
    /// </summary>
    /// <param name="iUrl">valid url</param>
    /// <param name="iHandler">txt declare who shall handle the downloaded text file</param>
    public void RequestTxt(string iUrl, TxtDownloadHandler iHandler)
    {
        StartCoroutine(PerformTxtDownload(iUrl, iHandler));
    }
    IEnumerator PerformTxtDownload(string iUrl, TxtDownloadHandler iHandler)
    {
        if (debug)
            Debug.Log("WWW txt: " + iUrl);
        WWW www = new WWW(iUrl);
        yield return www;
        // On error the handler is never called, and only the log records the failure.
        if (www.error == null)
        {
            iHandler(www.text, iUrl);
        }
        else
        {
            Debug.LogError("txt www error on url=" + iUrl + " --> " + www.error);
        }
    }

    int bundleDownloadCount;

    public int AwaitingBundleCount { get { return awaitingBundleCount; } }
    int awaitingBundleCount;


    /// <summary>
    /// request to download an assetbundle from iUrl
    /// </summary>
    /// <param name="iUrl">valid url</param>
    /// <param name="iHandler">declare who shall handle the asset</param>
    /// <param name="iProgressHandler">declare who shall handle the progress of the download</param>
    public void RequestBundle(string iUrl, BundleDownloadHandler iHandler, BundleDownloadProgressHandler iProgressHandler)
    {
        loadedBundle loadedBundle = null;

        // A cached entry with a null bundle means a download is still running. That case goes to
        // PerformBundleDownload, which waits on it.
        foreach (loadedBundle b in bundleCache)
        {
            if (b.path == iUrl)
            {
                loadedBundle = b;
                break;
            }
        }

        //use the cached bundle if it is already downloaded
        if (loadedBundle != null && loadedBundle.bundle != null)
        {
            iHandler(loadedBundle.bundle);
        }
        else
        {
            StartCoroutine(PerformBundleDownload(iUrl, iHandler, iProgressHandler));
        }
    }

    /// <summary>
    /// request to download an assetbundle from iUrl
    /// </summary>
    /// <param name="iUrl">valid url</param>
    /// <param name="iHandler">declare who shall handle the asset</param>
    public void RequestBundle(string iUrl, BundleDownloadHandler iHandler)
    {
        RequestBundle(iUrl, iHandler, null);
    }

    //to show the download progression
    IEnumerator PerformBundleDownload(string iUrl, BundleDownloadHandler iHandler, BundleDownloadProgressHandler iProgressHandler)
    {
        loadedBundle loadedBundle = null;

        // Searched again because another coroutine may have registered this URL since
        // RequestBundle checked.
        foreach (loadedBundle b in bundleCache)
        {
            if (b.path == iUrl)
            {
                loadedBundle = b;
                break;
            }
        }

        if (loadedBundle == null)
        {

            // Counted as awaiting while queued and while downloading. It is decremented only once
            // the download finishes.
            awaitingBundleCount++;
            // Polls once per frame until a slot frees. With concurrentBundleDownload at 0 or less
            // it never proceeds.
            while (bundleDownloadCount >= concurrentBundleDownload)
            {
                yield return new WaitForEndOfFrame();
            }
            bundleDownloadCount++;

            //declare this bundle in the cache (as downloading, fo that nobody ask to download it just after)
            loadedBundle = new loadedBundle(iUrl, null);
            // The entry with a null bundle makes later requests for the same URL wait instead of
            // starting a second download.
            bundleCache.Add(loadedBundle);

            if (debug)
                Debug.Log("WWW bundle: " + iUrl);
            WWW www = new WWW(iUrl);
            float progress = 0f;
            float step = .05f;
            if (iProgressHandler != null)
            {
                while (www.isDone == false)
                {
                    bool shouldNotify = false;
                    while (www.progress > progress)
                    {
                        shouldNotify = true;
                        progress += step;
                    }
                    if (shouldNotify)
                    {
                        iProgressHandler(progress);
                    }
                    yield return new WaitForEndOfFrame();
                }
            }
            else
            {
                yield return www;
            }
            // The debug delay runs while the slot is still counted, so it also holds back queued
            // downloads.
            if (debug)
                yield return new WaitForSeconds(debugBundleDownloadDelay);

            bundleDownloadCount--;
            awaitingBundleCount--;
            if (www.error == null && www.assetBundle != null)
            {
                //cache the bundle
                for (int i = 0; i < bundleCache.Count; i++)
                {
                    loadedBundle b = (loadedBundle)bundleCache[i];
                    if (b.path == iUrl)
                    {
                        // Fills the entry registered earlier, which releases coroutines waiting on
                        // this URL.
                        b.bundle = www.assetBundle;
                        break;
                    }

                }
                //in the handler, we shall intanciate the AssetBundle.
                iHandler(www.assetBundle);
            }
            else
            {
                Debug.LogError("bundle www error on url=" + iUrl + " --> " + www.error);
                // Removing the entry releases waiters, which then start their own download
                // attempt.
                bundleCache.Remove(loadedBundle);
            }
        }
        else
        {
            // Waits until the other download either stores its bundle or drops the entry after
            // failing. In the second case this request starts over.
            while (loadedBundle.bundle == null && bundleCache.Contains(loadedBundle))
            {
                yield return new WaitForEndOfFrame();
            }
            if (loadedBundle.bundle != null)
                iHandler(loadedBundle.bundle);
            else
                StartCoroutine(PerformBundleDownload(iUrl, iHandler, iProgressHandler));
        }
    }

    public float debugBundleDownloadDelay = 1f;

    public class loadedBundle
    {

        public loadedBundle(string iPath, AssetBundle iBundle)
        {
            path = iPath;
            bundle = iBundle;
        }

        public string path;
        public AssetBundle bundle;
    }

    int textureDownloadCount;

    public int AwaitingTextureCount { get { return awaitingTextureCount; } }

    int awaitingTextureCount;

    public int concurrentTextureDownload = 2;

    System.Collections.ArrayList textureCache;
    protected class loadedTexture
    {

        public loadedTexture(string iPath, Texture2D iImage)
        {
            image = iImage;
            path = iPath;
        }

        public Texture2D image;
        public string path;

    }

    /// <summary>
    /// request to download a texture file from iUrl
    /// </summary>
    /// <param name="iUrl">valid url</param>
    /// <param name="iHandler">txt declare who shall handle the downloaded image</param>
    public Texture2D RequestTexture(string iUrl, TextureDownloadHandler iHandler)
    {
        //declare an empty texture first, this is a fake texture that we complete with the real data as soon as it is downloaded
        loadedTexture loadedTexture = null;

        //search if it is in cache first
        foreach (loadedTexture tex in textureCache)
        {
            // On a cache hit the stored texture is returned and iHandler is not called.
            if (tex.path == iUrl)
            {
                loadedTexture = tex;
            }
        }

        if (loadedTexture == null)
        {
            // The caller gets a 1x1 white texture at once. LoadImage later fills this same object,
            // so references already handed out show the real image when it arrives.
            loadedTexture = new loadedTexture(iUrl, new Texture2D(1, 1));
            loadedTexture.image.SetPixels(new Color[] { Color.white });
            loadedTexture.image.Apply();
            textureCache.Add(loadedTexture);


            StartCoroutine(PerformTextureDownload(loadedTexture, iHandler));
        }

        return loadedTexture.image;

    }


    IEnumerator PerformTextureDownload(loadedTexture textureInCache, TextureDownloadHandler iHandler)
    {
        // Same queueing as for bundles, bounded by concurrentTextureDownload.
        awaitingTextureCount++;
        while (textureDownloadCount >= concurrentTextureDownload)
        {
            yield return new WaitForEndOfFrame();
        }
        textureDownloadCount++;

        if (debug)

            Debug.Log("WWW texture: " + textureInCache.path);
        WWW www = new WWW(textureInCache.path);

        yield return www;

        textureDownloadCount--;
        awaitingTextureCount--;

        if (www.error == null)
        {
            textureInCache.image.LoadImage(www.bytes);
            iHandler(textureInCache.image);
        }
        else
        {
            // On error the handler is not called and the cache entry keeps the white placeholder
            // image.
            Debug.LogError("texture www error on url=" + textureInCache.path + " --> " + www.error);
        }
    }

    /// <summary>
    /// delegate for text download
    /// </summary>
    /// <param name="iTxt">the downloaded text</param>
    /// <param name="iUrl">the url of the text</param>
    public delegate void TxtDownloadHandler(string iTxt, string iUrl);

    /// <summary>
    /// delegate for texture download
    /// </summary>
    /// <param name="iTexture">the downloaded texture</param>
    public delegate void TextureDownloadHandler(Texture2D iTexture);

    /// <summary>
    /// delegate for AssetBundle download
    /// </summary>
    /// <param name="iBundle">the downloaded AssetBundle</param>
    public delegate void BundleDownloadHandler(AssetBundle iBundle);

    /// <summary>
    /// handle AssetBundle download progress
    /// </summary>
    /// <param name="iProgress">the download progress</param>
    public delegate void BundleDownloadProgressHandler(float iProgress);
}
