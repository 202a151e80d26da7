/*
 * Applies this button's RoveMaterial as a template to every material slot of every RoveObject
 * under the selected nodes, then sends the new assignments to the renderer through
 * ReassignMaterials.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoveMatButton : MonoBehaviour {
    public RoveMaterial mat;

    public void ApplyMaterialToSelection() {
        foreach (Node selection in ManipulationsManager.GetInstance().SelectedNodes) {
            RoveObject[] roveObjects = selection.GetComponentsInChildren<RoveObject>();
            foreach (RoveObject rObj in roveObjects) {
                for(int i = 0; i < rObj.roveMaterials.Length; i++) {
                    // Slots that share a Unity material share one cached RoveMaterial, which the
                    // template overwrites.
                    rObj.roveMaterials[i] = RoveLORREDORMaterial.CreateMaterialMatchingPbrUnityMaterial(
                        rObj.GetComponent<Renderer>(),
                        i,
                        mat);
                }
                rObj.ReassignMaterials();
            }
        }
    }
}
