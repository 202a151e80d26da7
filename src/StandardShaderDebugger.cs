/*
 * At Start, converts every shared material of this object's renderers and their children's,
 * logging each material's name and shader before conversion and its resulting _Mode, read as a
 * BlendMode, afterwards.
 */
using UnityEngine;

public class StandardShaderDebugger : MonoBehaviour
{
    void Start()
    {
        Renderer[] renderers = this.GetComponentsInChildren<Renderer>();

        foreach(var renderer in renderers)
            foreach(var mat in renderer.sharedMaterials)
            {
                Debug.Log(mat.name + " " + mat.shader.name);

                StandardMaterialUtils.SetStandardShader(mat, false);
                StandardMaterialUtils.SetUpStandardLORREDORMaterial(mat);
                Debug.Log((StandardMaterialUtils.BlendMode) mat.GetFloat("_Mode"));
            }
    }
}
