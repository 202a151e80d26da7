using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// This utility is useful when you have a folder containing assetbundle.
public class LoadAssetBundleFolderUtility : MonoBehaviour
{
    public string m_folderPath;
    List<Transform> m_createdModel = new List<Transform>();
    public void Awake()
    {
        string[] lFilePath = Directory.GetFiles(m_folderPath, "*.assetbundle", SearchOption.AllDirectories);
        if (lFilePath.Length == 0)
        {
            Debug.Log("no file found in " + m_folderPath);
        }
        foreach (string lFile in lFilePath)
        {
            StartCoroutine(LoadAssetbundle(lFile));
        }
    }

    IEnumerator LoadAssetbundle(string file)
    {
        WWW www = new WWW("file://" + file);
        yield return www;
        if (www.error != null)
        {
            Debug.LogError("Fail loading : " + file + "  error : " + www.error);
        }
        else
        {
            var lObj = (GameObject.Instantiate(www.assetBundle.mainAsset) as GameObject).transform;
            // we add them on a hiding line on the current X
            Vector3 lPos = Vector3.zero;
            // Each new instance is placed 1 unit past the previous instance's x plus that
            // instance's bounds width; e.g. a previous instance at x = 2 with width 3 puts this
            // one at x = 6.
            if (m_createdModel.Count > 0)
            {
                Transform lPreviousObj = m_createdModel[m_createdModel.Count - 1];
                Bounds lBounds = LORREDOR.Utils.MiscUtils.GetHierarchicalBounds(lPreviousObj);
                lPos.x = lPreviousObj.position.x + lBounds.size.x + 1;
            }
            lObj.position = lPos;
            // Appended as each load finishes, so the line follows load completion order rather
            // than file order.
            m_createdModel.Add(lObj);

            // For optimisation purpose, this is not usefull
            www.assetBundle.Unload(false);

            if (lObj.localScale != Vector3.one)
            {
                Debug.Log("weird file=" + file);
            }
            
        }
    }
}
