/*
 * A collection seeded with default items that are thrown away the first time Add is called, so
 * later adds build a fresh list instead of appending to the defaults. Only Create can build one,
 * because the constructor is private.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Spooler.Options;

public class ClearOnFirstAddList<T> : ICollection<T>
{
    private readonly IList<T> listImplementation;

    /// <summary>
    /// Cleared on the first Add and never set back. For example, Create(1, 2) then Add(3) gives
    /// [3], a further Add(4) gives [3, 4], and calling Clear or Remove does not re-arm it.
    /// </summary>
    private bool firstAdd = true;

    private ClearOnFirstAddList(params T[] items)
    {
        listImplementation = new List<T>(items);
    }

    public void Add(T item)
    {
        if (firstAdd)
        {
            Clear();
            firstAdd = false;
        }

        listImplementation.Add(item);
    }

    public void Clear()
    {
        listImplementation.Clear();
    }

    public bool Contains(T item)
    {
        return listImplementation.Contains(item);
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
        listImplementation.CopyTo(array, arrayIndex);
    }

    public bool Remove(T item)
    {
        return listImplementation.Remove(item);
    }

    public int Count => listImplementation.Count;

    public bool IsReadOnly => listImplementation.IsReadOnly;

    public IEnumerator<T> GetEnumerator()
    {
        return listImplementation.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return ((System.Collections.IEnumerable)listImplementation).GetEnumerator();
    }

    public static ClearOnFirstAddList<T> Create(params T[] items)
    {
        return new ClearOnFirstAddList<T>(items);
    }
}
