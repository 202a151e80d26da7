// Stand-in for the Rove HD renderer: a Rove material (state only; Register gives it an id as the renderer would, nothing is uploaded).
using UnityEngine;

public class RoveMaterial : ScriptableObject
{
    public const uint UNREGISTERED = uint.MaxValue;

    private static uint s_nextId = 0;

    public RoveMaterialType type = RoveMaterialType.DIFFUSE;

    public Color color = Color.white;
    public float color_alpha = 1f;
    public Vector2 roughness = new Vector2(1f, 1f);
    public float extra_0 = 0f;
    public float extra_1 = 0f;

    public Color coating_color = Color.white;
    public Vector2 coating_roughness = new Vector2(1f, 1f);
    public float coating_thickness = 0f;
    public float coating_ior = 1.5f;

    public RoveMaterialMap color_map = new RoveMaterialMap();
    public RoveMaterialMap normal_map = new RoveMaterialMap();
    public RoveMaterialMap roughness_map = new RoveMaterialMap();
    public RoveMaterialMap coating_color_map = new RoveMaterialMap();

    public uint RoveID { get; private set; } = UNREGISTERED;

    void Awake()
    {
        // a new instance (also a copy made by Instantiate) is not declared to the renderer yet
        RoveID = UNREGISTERED;
    }

    /// <summary>Declares the material to the renderer once; RoveID is its id from then on.</summary>
    public void Register()
    {
        if (RoveID == UNREGISTERED)
        {
            RoveID = s_nextId++;
        }
    }

    /// <summary>Sends the changed properties to the renderer: nothing to send without a renderer.</summary>
    public void UpdateRoveMaterial()
    {
    }

    /// <summary>Copies every property (not the id) to other.</summary>
    public void CopyTo(RoveMaterial other)
    {
        other.type = type;
        other.color = color;
        other.color_alpha = color_alpha;
        other.roughness = roughness;
        other.extra_0 = extra_0;
        other.extra_1 = extra_1;
        other.coating_color = coating_color;
        other.coating_roughness = coating_roughness;
        other.coating_thickness = coating_thickness;
        other.coating_ior = coating_ior;
        color_map.CopyTo(other.color_map);
        normal_map.CopyTo(other.normal_map);
        roughness_map.CopyTo(other.roughness_map);
        coating_color_map.CopyTo(other.coating_color_map);
    }
}
