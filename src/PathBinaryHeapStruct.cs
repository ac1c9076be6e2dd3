/*
 * The same min-heap as PathBinaryHeap, but over a NativeArray the caller supplies, with a separate
 * count of live items. Its capacity is the array length: it never allocates, grows or disposes the
 * array. Clear only resets count, leaving stale values in the slots. ReduceNodeValue takes a
 * predicate because structs cannot be found by reference.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

public class PathBinaryHeapStruct<T> where T : struct
{
	public NativeArray<T> heapData;
	/// <summary>
	/// The number of live items; slots from count onward hold stale values.
	/// </summary>
	int count;
	IComparer<T> comparer = Comparer<T>.Default;

    const int maxNodeSentinel = 1000000;

    public PathBinaryHeapStruct(NativeArray<T> arr)
    {
        // The caller keeps ownership of arr and must dispose it.
        heapData = arr;
    }

    public PathBinaryHeapStruct(NativeArray<T> arr, IComparer<T> comparer)
    {
        this.heapData = arr;
        this.comparer = comparer;
    }

    public int Count
    {
        get
        {
            return count;
        }
    }

    public void Clear()
    {
        count = 0;
    }

    public T this[int index]
    {
        get
        {
            // Not checked against count, so it can return stale slots.
            return heapData[index];
        }
    }

    public void Add(T node)
    {
        int nodeIndex = count;
        // There is no capacity check here; the array length is the limit.
        heapData[count] = node;
        ++count;
        Reposition(nodeIndex);
    }

    void Reposition(int currentNewNodeIndex)
    {
        T nodeValue = heapData[currentNewNodeIndex];
        int parentIndex = ParentIndex(currentNewNodeIndex);
        while (currentNewNodeIndex > 0 && comparer.Compare(heapData[parentIndex], nodeValue) > 0)
        {
            heapData[currentNewNodeIndex] = heapData[parentIndex];
            heapData[parentIndex] = nodeValue;

            currentNewNodeIndex = parentIndex;
            parentIndex = ParentIndex(currentNewNodeIndex);
        }
        
    }

    public T Peek()
    {
        return heapData[0];
    }

    public T Pop()
    {
        // On an empty heap this reads whatever is left in slot 0 and returns it; the count check
        // below then skips the sift-down and count stays at 0.
        T ret = heapData[0];

        if (count > 0)
        {
            heapData[0] = heapData[count - 1];
            // The old last slot keeps its value but now lies outside the live range.
            --count;

            int nodeIndex = 0;

            while (true)
            {
                int left = LeftIndex(nodeIndex);
                int right = RightIndex(nodeIndex);
                int swapCandidate = nodeIndex;

                if (left < count)
                {
                    // The smaller child wins; on a tie there is no swap.
                    if (comparer.Compare(heapData[swapCandidate], heapData[left]) > 0)
                    {
                        swapCandidate = left;
                    }
                }

                if (right < count)
                {
                    if (comparer.Compare(heapData[swapCandidate], heapData[right]) > 0)
                    {
                        swapCandidate = right;
                    }
                }

                if (swapCandidate == nodeIndex) break;

                T tmpVal = heapData[nodeIndex];
                heapData[nodeIndex] = heapData[swapCandidate];
                heapData[swapCandidate] = tmpVal;

                nodeIndex = swapCandidate;
            }
        }

        return ret;
    }
    public bool Verify()
    {
        for (int i = count - 1; i >= 1; --i)
        {
            if (comparer.Compare(heapData[ParentIndex(i)], heapData[i]) > 0)
            {
                return false;
            }
        }
        return true;
    }

    public bool Exists(ExistsDelegate del)
    {
        for (int i = 0; i < count; ++i)
            if (del(heapData[i]))
                return true;
        return false;
    }
    public T Find(ExistsDelegate del)
    {
        for (int i = 0; i < count; ++i)
            if (del(heapData[i]))
                return heapData[i];
        // Returns default(T) when nothing matches, which cannot be told apart from a stored
        // default value.
        return new T();
    }

    public void ReduceNodeValue(ExistsDelegate del)
    {
        // Only the first match is re-sifted, and only upward, so its key must have decreased.
        for (int i = 0; i < count; ++i)
            if (del(heapData[i]))
            {
                Reposition(i);
                break;
            }
    }

    private static int ParentIndex(int  index)
    {
        return (index - 1) / 2;
    }

    private static int LeftIndex(int index)
    {
        return (2 * index) + 1;
    }

    private static int RightIndex(int index)
    {
        return (2 * index) + 2;
    }

    public delegate bool ExistsDelegate(T inVal);

}
