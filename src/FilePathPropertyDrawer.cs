/*
 * Unity property attribute that holds one extension string, set once in its constructor.
 */
using UnityEngine;
using UnityObject = UnityEngine.Object;

public class FilePathProperty : PropertyAttribute
{
    public readonly string extension;
    public FilePathProperty(string extension)
    {
        this.extension = extension;
    }
}
