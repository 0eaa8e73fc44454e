using System.Collections.Generic;

/// <summary>
/// An object that can go back to a pool; Reset returns it to its idle state.
/// </summary>
public interface IPoolableObject
{
    void Reset();
}

/// <summary>
/// Pool of reusable objects. Put resets the object and keeps it, up to the capacity; Fetch hands
/// back the most recently put one, or the default value when the pool is empty.
/// </summary>
public class ObjectPool<T> where T : IPoolableObject
{
    private readonly Stack<T> m_items;
    private readonly int m_capacity;

    public ObjectPool(int capacity)
    {
        m_capacity = capacity;
        m_items = new Stack<T>(capacity);
    }

    public T Fetch()
    {
        if (m_items.Count == 0)
        {
            return default(T);
        }
        return m_items.Pop();
    }

    /// <summary>
    /// An object put beyond the capacity is reset but not kept.
    /// </summary>
    public void Put(T item)
    {
        item.Reset();
        if (m_items.Count < m_capacity)
        {
            m_items.Push(item);
        }
    }

    public int PoolCount()
    {
        return m_items.Count;
    }
}
