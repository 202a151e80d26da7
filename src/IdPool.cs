/*
 * Maps integer ids to objects. MaxAllocatedId tracks the highest id used so far, so automatic ids
 * grow past it. Explicit ids may also be added. Removing an id frees it but does not lower the
 * maximum.
 */
using System.Collections.Generic;

/// <summary>
/// Keeps objects under an integer id. New ids follow the highest id allocated so far.
/// </summary>
public class IdPool<T>
{
    private readonly Dictionary<int, T> _objects = new Dictionary<int, T>();

    public int MaxAllocatedId { get; set; } = -1;

    public int Count => _objects.Count;

    public int AddObject(T obj)
    {
        // Skips ids already taken, for example when MaxAllocatedId was set lower by hand: with ids
        // 0 and 1 used and the maximum reset to -1, the next id is 2.
        do
        {
            MaxAllocatedId++;
        }
        while (_objects.ContainsKey(MaxAllocatedId));

        _objects[MaxAllocatedId] = obj;
        return MaxAllocatedId;
    }

    public bool AddObject(int id, T obj)
    {
        if (id < 0 || _objects.ContainsKey(id))
            return false;

        _objects[id] = obj;
        if (id > MaxAllocatedId)
            MaxAllocatedId = id;
        return true;
    }

    public T GetObjectById(int id)
    {
        T obj;
        return _objects.TryGetValue(id, out obj) ? obj : default(T);
    }

    public bool ContainsObject(int id)
    {
        return _objects.ContainsKey(id);
    }

    public void RemoveObject(int id)
    {
        _objects.Remove(id);
    }

    public bool TryRemoveObject(int id)
    {
        return _objects.Remove(id);
    }

    public List<T> GetAllObjects()
    {
        return new List<T>(_objects.Values);
    }
}
