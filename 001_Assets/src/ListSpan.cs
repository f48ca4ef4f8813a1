/*
 * A view over a contiguous window of a List<T>, set by a start offset and a count, so sub-ranges
 * can be read and sliced without copying elements. Indexing, enumeration and IndexOf take
 * positions relative to the window and add start before reading the backing list. The range is
 * checked against the list's size only when the view is built.
 */
using System;
using System.Collections.Generic;

public struct ListSpan<T>
{
    private List<T> list;
    private int start;
    private int count;

    public int Count => count;

    public bool IsEmpty => count == 0;

    public ListSpan(List<T> list, int start, int count)
    {
        if (list == null)
        {
            throw new ArgumentNullException(nameof(list));
        }
        // Example: for a list of 5, start 3 with count 2 passes (3+2=5), but count 3 throws.
        if (start < 0 || count < 0 || start + count > list.Count)
        {
            throw new ArgumentOutOfRangeException($"Invalid range: start={start}, count={count}, list.Count={list.Count}");
        }
        this.list = list;
        this.start = start;
        this.count = count;
    }

    public T this[int index]
    {
        get
        {
            // Bounds are checked against the window, so index 0 is the element at start in the
            // backing list.
            if (index < 0 || index >= count)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            return list[start + index];
        }
    }

    public IEnumerator<T> GetEnumerator()
    {
        for (int i = 0; i < count; i++)
        {
            yield return list[start + i];
        }
    }
    /// <summary>
    ///  Создает новый ListSpan, срезанный из текущего ListSpan.
    /// Метод отвечает за создание подмножества текущего списка, начиная с определённого индекса и с заданной длиной.
    /// </summary>
    /// <param name="newStart">Новый диапазон относительно текущего диапазона</param>
    /// <param name="newCount">Новое количество элементов относительно текущего диапазона</param>
    public ListSpan<T> Slice(int newStart, int newCount)
    {
        if (newStart < 0 || newCount < 0 || newStart + newCount > count)
        {
            throw new ArgumentOutOfRangeException($"Invalid slice: newStart={newStart}, newCount={newCount}, currentCount={count}");
        }
        // Offsets compose: a window starting at 2, sliced with newStart 1, gets backing start 3.
        return new ListSpan<T>(list, start + newStart, newCount);
    }

    public List<T> ToList()
    {
        // Copies the window into a new list, so later edits to either list don't affect the other.
        return list.GetRange(start, count);
    }

    public int IndexOf(T entry)
    {
        for (int i = 0; i < count; i++)
        {
            if (EqualityComparer<T>.Default.Equals(list[start + i], entry)) return i;
        }
        // Positions found are relative to the window, and -1 means no element in the window
        // matched.
        return -1;
    }
}
