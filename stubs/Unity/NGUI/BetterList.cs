// Stand-in for NGUI's BetterList<T> (the UI library): a growable array with a public size field.
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// An index outside 0..size-1 makes Array.Copy throw in this stub, while NGUI's BetterList ignores
/// such an index.
/// </summary>
public class BetterList<T> : IEnumerable<T>
{
    public T[] buffer = new T[8];
    public int size;

    public T this[int i] { get => buffer[i]; set => buffer[i] = value; }

    public IEnumerator<T> GetEnumerator()
    {
        for (int i = 0; i < size; i++) yield return buffer[i];
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public void Add(T item)
    {
        if (size == buffer.Length) Array.Resize(ref buffer, size * 2);
        buffer[size++] = item;
    }

    public bool Remove(T item)
    {
        int i = Array.IndexOf(buffer, item, 0, size);
        if (i >= 0) RemoveAt(i);
        return i >= 0;
    }

    public void RemoveAt(int index)
    {
        size--;
        Array.Copy(buffer, index + 1, buffer, index, size - index);
        buffer[size] = default;
    }

    public T Pop()
    {
        if (size == 0) return default;
        T item = buffer[--size];
        buffer[size] = default;
        return item;
    }

    public void Clear()
    {
        Array.Clear(buffer, 0, size);
        size = 0;
    }
}
