/*
 * Copies the inspector flag into the static StandardMaterialUtils.useStandardShaders when Awake
 * runs.
 */
using UnityEngine;

public class StandardShaderSwitch : MonoBehaviour
{
    public bool useStandardShaders = true;

    public void Awake()
    {
        StandardMaterialUtils.useStandardShaders = useStandardShaders;
    }
}
