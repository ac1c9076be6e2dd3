/*
 * A min-heap stored in a List: the element the comparer ranks smallest sits at index 0. Add
 * appends and sifts up, Pop moves the last element to the root and sifts down, and ReduceNodeValue
 * sifts up an element whose key has dropped. The indexer, Exists and Find walk the storage order,
 * not priority order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PathBinaryHeap<T> where T : class
{
	List<T> heapData;
	IComparer<T> comparer = Comparer<T>.Default;

    const int maxNodeSentinel = 1000000;

    public PathBinaryHeap(int capacity)
    {
        this.heapData = new List<T>(capacity);
    }

    public PathBinaryHeap(int capacity, IComparer<T> comparer)
    {
        this.heapData = new List<T>(capacity);
        this.comparer = comparer;
    }

    public int Count
    {
        get
        {
            return heapData.Count;
        }
    }

    public void Clear()
    {
        heapData.Clear();
    }

    public T this[int index]
    {
        // Reads storage order; only index 0 is guaranteed to be the minimum.
        get
        {
            return heapData[index];
        }
    }

    public void Add(T node)
    {
        int nodeIndex = heapData.Count;
        heapData.Add(node);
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
        // On an empty heap this read throws, since List indexing past Count fails.
        T ret = heapData[0];

        if (heapData.Count > 0)
        {
            // With one element, it is copied onto itself and removed, and the loop finds no
            // children.
            heapData[0] = heapData[heapData.Count - 1];
            heapData.RemoveAt(heapData.Count - 1);

            int nodeIndex = 0;

            while (true)
            {
                int left = LeftIndex(nodeIndex);
                int right = RightIndex(nodeIndex);
                int swapCandidate = nodeIndex;

                if (left < heapData.Count)
                {
                    // The smaller child is chosen; on a tie (Compare == 0) there is no swap, so
                    // equal keys stay where they are.
                    if (comparer.Compare(heapData[swapCandidate], heapData[left]) > 0)
                    {
                        swapCandidate = left;
                    }
                }

                if (right < heapData.Count)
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
        // Checks every child against its parent; an empty or single-item heap returns true.
        for (int i = heapData.Count - 1; i >= 1; --i)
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
        for (int i = 0; i < heapData.Count; ++i)
            if (del(heapData[i]))
                return true;
        return false;
    }
    public T Find(ExistsDelegate del)
    {
        for (int i = 0; i < heapData.Count; ++i)
            if (del(heapData[i]))
                return heapData[i];
        return null;
    }

    public void ReduceNodeValue(T node)
    {
        // Finds the node by reference and only moves it upward, so call this after its key has
        // decreased. A node not in the heap leaves nodeIndex equal to Count, and the read in
        // Reposition throws.
        int nodeIndex = 0;
        for (; nodeIndex < heapData.Count; ++nodeIndex)
            if (heapData[nodeIndex] == node)
                break;

        Reposition(nodeIndex);
    }

    private static int ParentIndex(int  index)
    {
        // Example: the parent of 5 is 2, and LeftIndex/RightIndex of 2 are 5 and 6. For index 0
        // this returns 0 through integer division, but Reposition stops at index 0 first.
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
