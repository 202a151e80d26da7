/*
 * Fills a panel with one button per listed RoveMaterial, reusing the template button for the first
 * entry and cloning it for each of the rest.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoveMatSelector : MonoBehaviour {
    public RoveMatButton button;
    public RoveMaterial[] list;

    void Awake() {
        // Because the panel is hidden here, Start runs only when ShowPanel first activates it.
        gameObject.SetActive(false);
    }

    public void ShowPanel(bool state) {
        gameObject.SetActive(state);
    }

    void Start() {
        for (int i = 0; i < list.Length; ++i) {
            RoveMatButton rmb = i == 0 ? button : GameObject.Instantiate(button);
            rmb.transform.SetParent(button.transform.parent);
            rmb.transform.localScale = button.transform.localScale;
            rmb.mat = list[i];
            rmb.GetComponentInChildren<Text>().text = list[i].name;
        }
    }
}
