/*
 * Gives List<T> a cursor interface in which a POSITION holds a 1-based index. GetNext and GetPrev
 * return the element under the cursor and then move it, becoming null past either end or, with
 * bWrap, jumping to the other end so that polygons can be walked as rings. Positions are plain
 * indices, so inserting or removing before one shifts what it refers to.
 */
using System.Collections.Generic;

internal struct POSITION 
{
    private int position;
    public POSITION(int pos)
    {
        position = pos;
    }

    public POSITION(POSITION pos)
    {
        position = pos.position;
    }

    public bool IsNULL()
    {
        return position == 0; // position starts at 1, so 0 is NULL
    }

    /// <summary>
    /// Converts to a 0-based index; a null or out-of-range position maps to index 0.
    /// </summary>
    public int GetPosition(int size)
    {
        if (position < 1 || position > size)
            return 0;
        return position - 1;
    }

    /// <summary>
    /// Returns the current 0-based index and advances. Stepping past size, or starting out of
    /// range, leaves the position null.
    /// </summary>
    public int GetNextPosition(int size)
    {
        if (position < 1 || position > size)
        {
            position = 0;
            return 0;
        }

        int current = position - 1;
        ++position;

        if (position < 1 || position > size)
            position = 0;

        return current;
    }

    /// <summary>
    /// Works like GetNextPosition but steps back; moving back from position 1 gives null.
    /// </summary>
    public int GetPrevPosition(int size)
    {
        if (position < 1 || position > size)
        {
            position = 0;
            return 0;
        }

        int current = position - 1;
        --position;
        if (position < 1 || position > size)
            position = 0;
        return current;
    }

    public override bool Equals(object obj)
    {
        return this.Equals((POSITION)obj);
    }

    public bool Equals(POSITION p)
    {
        return position == p.position;
    }

    public override int GetHashCode()
    {
        return position.GetHashCode();
    }

    public static bool operator ==(POSITION a, POSITION b) => a.Equals(b);
    public static bool operator !=(POSITION a, POSITION b) => !(a == b);
}

internal class CList<T> : List<T>
{
    /// <summary>
    /// pos is a copy, so advancing it leaves the caller's cursor unmoved. After the step it is the
    /// 1-based index of the following element, which is the 0-based slot right after the original;
    /// inserting after position 2 in a five-element list goes to index 2. At the tail it appends.
    /// </summary>
    public void InsertAfter(POSITION pos, T item) // insert after specified position
    {
        pos.GetNextPosition(this.Count);
        if (pos.IsNULL())
        {
            this.Add(item);
            return;
        }
        this.Insert(pos.GetPosition(this.Count), item);
    }

    public POSITION GetHeadPosition()
    {
        if (this.Count > 0)
            return new POSITION(1);
        return new POSITION(0);
    }

    public POSITION GetTailPosition()
    {
        if (this.Count > 0)
            return new POSITION(this.Count);
        return new POSITION(0);
    }

    public T GetNext(ref POSITION pos, bool bWrap = false) // get next and increment position reference
    {
        if (pos.IsNULL()) return default(T);        

        T retval = this[pos.GetNextPosition(this.Count)];

        if (pos.IsNULL() & bWrap)  // test for wrap for closed optimization
            pos = GetHeadPosition();

        return retval;
    }

    public T GetPrev(ref POSITION pos, bool bWrap = false)
    {
        if (pos.IsNULL()) return default(T);

        T retval = this[pos.GetPrevPosition(this.Count)];

        if (pos.IsNULL() & bWrap)
            pos = GetTailPosition();

        return retval;
    }

    public T GetHead()
    {
        if (this.Count == 0)
            return default(T);
        return this[0];
    }

    public T GetTail()
    {
        if (this.Count == 0)
            return default(T);
        return this[this.Count - 1];
    }

    /// <summary>
    /// Later positions now refer to one element further on.
    /// </summary>
    public void RemoveAt(POSITION pos)
    {
        this.RemoveAt(pos.GetPosition(this.Count));
    }

    public T RemoveHead()
    {
        if (this.Count == 0)
            return default(T);
        var head = this[0];
        RemoveAt(GetHeadPosition());
        return head;
    }

    public void AddHead(T item)
    {
        if (this.Count > 0)
        {
            this.Insert(0, item);
            return;
        }

        this.Add(item); // empty list
    }

    public void AddTail(T item)
    {
        this.Add(item);
    }

    public void AddTail(CList<T> list)
    {
        this.AddRange(list);
    }

    public void RemoveAll()
    {
        this.Clear();
    }

    public int GetCount()
    {
        return this.Count;
    }

    public T GetAt(POSITION pos)
    {
        return this[pos.GetPosition(this.Count)];
    }

    public void SetAt(POSITION pos, T item)
    {
        this[pos.GetPosition(this.Count)] = item;
    }
}
