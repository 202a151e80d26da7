/*
 * Starts a WWW request for m_assetBundleLocalPath in Awake and polls it each frame; when done it
 * logs the error or instantiates the bundle's main asset, then disables itself so this happens
 * once.
 */
using UnityEngine;

public class LoadAssetBundleUtility : MonoBehaviour
{
    public string m_assetBundleLocalPath;
    WWW m_www;
    public void Awake()
    {
        m_www = new WWW(m_assetBundleLocalPath);
    }

    public void Update()
    {
        if (m_www.isDone)
        {
            if (m_www.error != null)
            {
                Debug.LogError("Error while downloading assetbundle at : " + m_assetBundleLocalPath  + "  error : " + m_www.error + "\n");
            }
            else
            {
                GameObject.Instantiate(m_www.assetBundle.mainAsset);
            }
            enabled = false;
        }
    }
}
