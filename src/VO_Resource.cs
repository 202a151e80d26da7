/*
 * Abstract element base whose state starts at VO_Resource_State.ready.
 */
using System.Xml.Serialization;
using UnityEngine;

public abstract class VO_Resource : VO_Element
{
    public string state = VO_Resource_State.ready;
}
