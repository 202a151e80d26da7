/*
 * Composite reference whose CompositeSource reads and writes xmlComposition. Its Size is a plain
 * settable value that starts at zero, so the base size calculation and cache are never used.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
[XmlRoot("vo_reference_compositeobject3d")]
public class VO_Reference_CompositeObject3D : VO_Reference
{
    public string xmlComposition;

    public override string CompositeSource
    {
        get => xmlComposition;

        set => xmlComposition = value;
    }

    public override Vector3 Size { get; set; } = Vector3.zero;
}
