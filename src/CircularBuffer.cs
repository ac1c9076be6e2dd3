/*
 * Fixed-size ring of values where nextIndex marks the slot written next, which holds the oldest
 * value once the ring has wrapped. Insert and Update work at that slot and then advance it,
 * wrapping to zero at the end, while Get and Replace address slots by offset from it.
 */
using UnityEngine;

[System.Serializable]
public class CircularBuffer<T>
{
    public delegate T InitializerDelegate(int index);

    public int Length
    {
        get { return buffer.Length; }
    }

    private T[] buffer;
    private int nextIndex;

    public CircularBuffer(int size)
    {
        buffer = new T[size];
    }

    public CircularBuffer(int size, T initialValue) : this(size)
    {
        for (int i = 0; i < size; i++)
        {
            buffer[i] = initialValue;
        }
    }

    public CircularBuffer(int size, InitializerDelegate init) : this(size)
    {
        for (int i = 0; i < size; i++)
        {
            buffer[i] = init.Invoke(i);
        }
    }

    public void Insert(T val)
    {
        buffer[nextIndex] = val;
        Inc();
    }

    public void Replace(int offset, T val)
    {
        offset += nextIndex;
        offset %= buffer.Length;
        // C# % keeps the dividend's sign, so offset -1 with nextIndex 0 and length 4 gives -1,
        // shifted here to slot 3, the newest value.
        if (offset < 0) offset += buffer.Length;
        buffer[offset] = val;
    }

    public T Update()
    {
        // Reads the slot before advancing and leaves its contents unchanged.
        var idx = nextIndex;
        Inc();
        return buffer[idx];
    }

    public void Update(ref T newVal)
    {
        var idx = nextIndex;
        Inc();
        buffer[idx] = newVal;
    }

    private void Inc()
    {
        nextIndex = (nextIndex + 1) % buffer.Length;
    }

    public T Get(int offset)
    {

        offset += nextIndex;
        offset %= buffer.Length;
        if (offset < 0) offset += buffer.Length;
        return buffer[offset];
    }

    public void Get(int offset, ref T refVal)
    {
        offset += nextIndex;
        offset %= buffer.Length;
        if (offset < 0) offset += buffer.Length;
        refVal = buffer[offset];
    }
}
