/*
 * Builds one toggle per catalog item type found among the scene's export-visible items, and
 * reports the checked types to a callback. LoadSceneItemTypeToggles clears old toggles, walks the
 * scene tree from the root node and reports every type found. It then clones the hidden template
 * once per type, and each clone's name holds its type string. ToggleUpdate reads those names back
 * whenever a toggle changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORREDOR.UI.Interface;
using UnityEngine;
using UnityEngine.UI;

public class ItemTypeGroup : MonoBehaviour
{
    [SerializeField]
    private Toggle _templateToggle;

    [SerializeField]
    private GameObject _generateGO;

    /// <summary>
    /// Stored on each load; ToggleUpdate calls it, so it must be set before any toggle fires.
    /// </summary>
    private Action<string[]> m_onToggleUpdate;

    public void LoadSceneItemTypeToggles(Action<string[]> onToggleUpdate)
    {
        m_onToggleUpdate = onToggleUpdate;
        _templateToggle.gameObject.SetActive(false);
        DestroyToggles();
        List<string> types = CheckItemTypeInScene();
        // The callback gets every found type before any toggle exists.
        m_onToggleUpdate(types.ToArray());
        _generateGO.SetActive(types.Any());
        InstantiateToggles(types);
    }

    private void InstantiateToggles(List<string> usedTypes)
    {
        for (var i = 0; i < usedTypes.Count; i++)
        {
            var newToggle = Instantiate(_templateToggle.gameObject);
            newToggle.SetActive(true);
            newToggle.transform.SetParent(transform);
            newToggle.name = usedTypes[i];
            // The label key is the prefix plus the type, e.g. type "chair" gives
            // "guideline.popup.pdf.selection.chair".
            newToggle.GetComponentInChildren<Text>().text = UIMainController.Instance.Localize("guideline.popup.pdf.selection." + usedTypes[i]);
            newToggle.GetComponent<Toggle>().onValueChanged.AddListener(ToggleUpdate);
            // SetParent keeps world scale by default, so local scale is reset to 1 to match the
            // template.
            newToggle.transform.localScale = new Vector3(1,1,1);
        }
    }

    private void DestroyToggles()
    {
        var toggles = transform.GetComponentsInChildren<Toggle>();
        for (var i = 0; i < toggles.Length; i++)
        {
            // The template is kept so that later loads can clone it again.
            if (toggles[i] == _templateToggle) continue;
            Destroy(toggles[i].gameObject);
        }
    }

    private List<string> CheckItemTypeInScene()
    {
        Node rootNode = SceneManager.GetInstance().GetRootNode();
        List<string> itemTypesInScene = new List<string>();
        RecursiveFindItemTypes(rootNode, itemTypesInScene);
        return itemTypesInScene;
    }

    private void RecursiveFindItemTypes(Node node, List<string> itemTypesInScene)
    {
        var item = node as Item;
        if (item != null && item.Model != null && item.Model.LibEntry != null)
        {
            string type = item.Model.LibEntry.CatalogItem.Type;
            // Each type is added once, in depth-first order. A hidden item doesn't block a later
            // visible item of the same type.
            if (!itemTypesInScene.Contains(type) && item.Model.VisibleInExports)
            {
                itemTypesInScene.Add(type);
            }
        }

        for (int i = 0; i < node.AllChildren.Count; i++)
        {
            RecursiveFindItemTypes(node.AllChildren[i], itemTypesInScene);
        }
    }

    private void ToggleUpdate(bool b)
    {
        var toggles = transform.GetComponentsInChildren<Toggle>();
        var types = new List<string>();
        for (var i = 0; i < toggles.Length; i++)
        {
            // The bool argument is unused. The selection is rebuilt from all active, checked
            // toggles, and the inactive template fails the activeInHierarchy test.
            if (toggles[i].gameObject.activeInHierarchy && toggles[i].isOn) types.Add(toggles[i].name);
        }

        if (!types.Any()) _generateGO.SetActive(false);
        else _generateGO.SetActive(true);
        m_onToggleUpdate(types.ToArray());
    }
}
