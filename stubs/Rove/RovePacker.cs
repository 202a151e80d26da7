// Stand-in for the Rove HD renderer: the texture-atlas packer. It keeps which atlases are dirty and clears them on
// Refresh (there is no GPU atlas to rebuild); the debug drawing draws nothing.
using System;
using System.Collections.Generic;

public class RovePacker
{
    public event Action<string> OnPackerError;

    private readonly HashSet<RoveTextureType> _dirty = new HashSet<RoveTextureType>();

    public void SetDirty(RoveTextureType type)
    {
        _dirty.Add(type);
    }

    public void Refresh()
    {
        _dirty.Clear();
    }

    public void DrawForDebug(RoveTextureType type)
    {
    }

    public void OnDrawGizmos(RoveTextureType type)
    {
    }
}
