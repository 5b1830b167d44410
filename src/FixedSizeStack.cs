/*
 * A linked-list stack capped at maxSize. Push adds at the front and drops from the back when over
 * the cap, so the oldest entries are lost. The array constructor pushes from the end, so the
 * array's first element ends up on top, matching GetArray's order.
 */
using System.Collections.Generic;
using UnityEngine;

public class FixedSizeStack<T> : LinkedList<T>
{
    private readonly int maxSize;

    public FixedSizeStack(int maxSize)
    {
        this.maxSize = maxSize;
    }

    public FixedSizeStack(T[] values, int maxSize)
    {
        this.maxSize = maxSize;

        if (values == null || values.Length == 0)
            return;
        for (int i = values.Length - 1; i >= 0; i--)
            Push(values[i]);
    }

    public void Push(T item)
    {
        AddFirst(item);
        if (Count > maxSize)
            RemoveLast();
    }

    public T Pop()
    {
        // First is null on an empty stack, so Pop and Peek throw; callers check Count first.
        T value = First.Value;
        RemoveFirst();
        return value;
    }

    public T Peek()
    {
        return First.Value;
    }

    public T[] GetArray()
    {
        T[] array = new T[Count];
        CopyTo(array, 0);
        return array;
    }
}
