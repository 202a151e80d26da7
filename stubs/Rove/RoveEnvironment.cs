// Stand-in for the Rove HD renderer: the lighting environment (state only, nothing is sent to a renderer).
using UnityEngine;

public class RoveEnvironment : MonoBehaviour
{
    public const uint ENVIRONMENT_SKY = 0;
    public const uint ENVIRONMENT_MAP = 1;

    public uint environment_type = ENVIRONMENT_SKY;
    public Texture2D environment_map;
    public float environment_intensity = 1f;
    public float environment_rotation = 0f;

    public void SetEnvironmentType(uint type)
    {
        environment_type = type;
    }

    public void SetEnvironmentMap(Texture2D map)
    {
        environment_map = map;
    }

    public void SetEnvironmentProperties(float intensity, float rotation)
    {
        environment_intensity = intensity;
        environment_rotation = rotation;
    }
}
