using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents a scriptable object which contains a list of named styles. Styles must have different names.
/// </summary>

public class StylesList<TResource, TNamedStyleResource> : 
    ScriptableObject,
    ISerializationCallbackReceiver
    where TNamedStyleResource : NamedStyleResource<TResource>
{

    [SerializeField]
    private List<TNamedStyleResource> _list;


    #region Public Methods

    /// <summary>
    /// Returns first style resource of the list with matching name or null if there is no such element.
    /// </summary>
    public TNamedStyleResource Get(string resourceName)
    {
        // Names are unique after deserialization, so the first match is the only one; an empty
        // list gives null.
        return _list.FirstOrDefault(r => r.Name == resourceName);
    }

    #endregion


    #region Serialization Callbacks

    public void OnBeforeSerialize()
    {
    }

    /// <summary>
    /// Makes names unique after load by appending "_1" until free, e.g. A, A, A becomes A, A_1,
    /// A_1_1.
    /// </summary>
    public void OnAfterDeserialize()
    {
        List<string> names = new List<string>();
        foreach (var item in _list)
        {
            while (names.Contains(item.Name))
            {
                item.Name += "_1";
            }

            names.Add(item.Name);
        }
    }

    #endregion
}
