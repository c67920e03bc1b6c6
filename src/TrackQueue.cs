/*
 * Double-ended queue over a fixed ring of preallocated TrackQueueItem objects that are reused
 * rather than passed in. pos is the array slot of the front, and element i lives at (pos + i) %
 * capacity. Pushes raise count, and PushFront also moves pos; each push returns the reused item
 * after clearing it. Insert, Move and Swap reorder item references between slots. The private
 * fields are serialized so the state persists in Unity.
 */
using UnityEngine;
using System;

[System.Serializable]
public class TrackQueue
{
    public int count
    {
        get { return _count; }
        private set { _count = value; }
    }

    public int capacity
    {
        get { return queue.Length; }
        // Setting capacity allocates a new, empty array of that length.
        private set { queue = new TrackQueueItem[value]; }
    }

    [SerializeField] private TrackQueueItem[]    queue;
    [SerializeField] private int _count;
    [SerializeField] private int pos;

    public TrackQueue(int pMaxCapacity)
    {
        capacity = pMaxCapacity;
        // Every slot gets an item up front; pushes only recycle these items.
        queue = new TrackQueueItem[capacity];   
        for(int i = 0; i < queue.Length; i++)
        {
            queue[i] = new TrackQueueItem();
        }
    }


    public TrackQueueItem PeekFront()
    {
        if (count == 0)
            throw new Exception("Cannot peek with a count of 0");

        return queue[GetArrayIndex(0)];
    }

    /// <summary>
    /// The popped item stays in its slot and is cleared when a later push reaches it, so callers
    /// should not keep using it after further pushes.
    /// </summary>
    public TrackQueueItem PopFront()
    {
        if (count == 0)
            throw new Exception("Cannot pop with a count of 0");

        TrackQueueItem  oValue = queue[GetArrayIndex(0)];
        pos   = (pos + 1) % capacity;
        count--;

        return oValue;
    }

    public TrackQueueItem PeekBack()
    {
        if (count == 0)
            throw new Exception("Cannot peek with a count of 0");

        return queue[GetArrayIndex(count - 1)];
    }

    public TrackQueueItem PopBack()
    {
        if (count == 0)
            throw new Exception("Cannot pop with a count of 0");

        TrackQueueItem  oValue = queue[GetArrayIndex(count - 1)];
        count--;

        return oValue;
    }

    public TrackQueueItem PushBack()
    {
        // count can reach at most capacity − 1, which leaves one slot unused. Example: with
        // capacity 4, a push throws once count is 3.
        if (count >= capacity - 1)
            throw new Exception("Max capacity reached");

        count++;
        TrackQueueItem oReturn = PeekBack();

        oReturn.Clear();

        return oReturn;
    }

    public TrackQueueItem PushFront()
    {
        if (count >= capacity - 1)
            throw new Exception("Max capacity reached");

        // Moves the front back one slot, wrapping 0 to capacity − 1.
        pos--;
        if (pos < 0)
            pos = capacity - 1;

        count++;
        TrackQueueItem oReturn = PeekFront();

        oReturn.Clear();

        return oReturn;
    }

    private int    GetArrayIndex(int pElementIndex)
    {
        if (pElementIndex < 0)
            throw new Exception("pElementIndex can't be negative");

        if (pElementIndex >= count)
            throw new Exception(string.Format("ElementIndex {0} is greater than TrackQueue Count {1}", pElementIndex, count));

        // Example: with capacity 4 and pos 3, element 1 maps to (3 + 1) % 4 = 0.
        return (pos + pElementIndex) % capacity;
    }

    public TrackQueueItem   this[int pElementIndex]
    {
        get
        {
            return queue[GetArrayIndex(pElementIndex)];
        }
        private set
        {
            queue[GetArrayIndex(pElementIndex)] = value;
        }
    }

    /// <summary>
    /// Pushes at the back, then shifts later elements one step toward the back and puts the new
    /// item at pElementIndex. Example: count 3 and index 1 give count 4, then [3]=[2], [2]=[1],
    /// [1]=new item.
    /// </summary>
    public TrackQueueItem   Insert(int pElementIndex)
    {
        //Place at the back
        TrackQueueItem lInserted = PushBack();

        int lBack   = count;
        while(--lBack > pElementIndex)
        {
            this[lBack] = this[lBack - 1];
        }

        this[pElementIndex] = lInserted;

        return lInserted;
    }

    public void Swap(int pElementIndexA, int pElementIndexB)
    {
        int lIdxA = GetArrayIndex(pElementIndexA);
        int lIdxB = GetArrayIndex(pElementIndexB);

        TrackQueueItem lValueA = queue[lIdxA];
        queue[lIdxA]  = queue[lIdxB];
        queue[lIdxB]  = lValueA;
    }

    /// <summary>
    /// Rotates the elements between the two indexes by one step, so the moved item lands at
    /// pElementIndexTo and the items between shift toward pElementIndexFrom.
    /// </summary>
    public void Move(int pElementIndexFrom, int pElementIndexTo)
    {
        if (pElementIndexFrom < pElementIndexTo)
        {
            //Clock wise rotation
            TrackQueueItem  lProgress = this[pElementIndexFrom];
            for(int i = pElementIndexFrom; i < pElementIndexTo; i++)
            {
                this[i] = this[i + 1];
            }
            this[pElementIndexTo] = lProgress;            
        }
        else if (pElementIndexFrom > pElementIndexTo)
        {
            //Anti-clock wise rotation
            TrackQueueItem      lProgress = this[pElementIndexFrom];
            for(int i = pElementIndexFrom; i > pElementIndexTo; i--)
            {
                this[i] = this[i - 1];
            }
            this[pElementIndexTo] = lProgress;
        }
        else
        {
            //no change, they're the same object!
        }
    }

    /// <summary>
    /// Clears every item, including slots beyond count, and restarts the front at slot 0.
    /// </summary>
    public void Clear()
    {
        for(int i = 0; i < this.queue.Length; i++)
        {
            queue[i].Clear();
        }
        this.count = 0;
        this.pos = 0;
    }

}
