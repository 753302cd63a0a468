using System;
using System.Linq;

/// <summary>
/// Fixed-capacity ring buffer that overwrites the oldest value when full and reads back
/// newest-first.
/// </summary>
public class CircularQueue<T>
{
    /// <summary>
    /// The length of the circular buffer
    /// </summary>
    private uint length;

    /// <summary>
    /// Length of the circular buffer.
    /// </summary>
    public uint Length
    {
        get { return length; }
    }

    /// <summary>
    /// The data.
    /// </summary>
    private T[] Data;

    /// <summary>
    /// The position of the tail data.
    /// </summary>
    private int Tail;

    /// <summary>
    /// The position of the head data.
    /// </summary>
    private int Head;

    /// <summary>
    /// Initializes a new instance of the <see cref="CircularQueue{T}"/> class.
    /// </summary>
    /// <param name="len">Length of the circular buffer.</param>
    public CircularQueue(uint len)
    {
        this.length = len;

        //We add one element to the array, so that a full buffer can be told apart from an empty one, where head and tail point to the same index
        this.Data  = new T[len + 1];
        this.Tail  = 0;
        this.Head  = 0; // Head == Tail ==> indicates that buffer is empty

    }

    /// <summary>
    /// Add the specified value.
    /// </summary>
    /// <param name="value">Value.</param>
    public void Add(T value)
    {
        this.Data[this.Head] = value;
        this.Head            = this.Head+1;
        if(this.Head >= this.Data.Length)
        {
            this.Head = 0;
        }

        // Landing on Tail means the buffer was full, so the oldest item is dropped by moving Tail
        // forward; capacity stays at len items.
        if (this.Head == this.Tail)
        {
            this.Tail = this.Tail+1;
        }

        if (this.Tail >= this.Data.Length)
        {
            this.Tail = 0;
        }

    }

    /// <summary>
    /// Number of stored data
    /// </summary>
    /// <returns>Number of data.</returns>
    public int NData()
    {
        // Head minus Tail, wrapped by the array size; with len 3 (array 4), Head 1 and Tail 2
        // gives -1 + 4 = 3 items.
        int last_pos = this.Head - this.Tail;

        if (last_pos < 0)
        {
            last_pos = last_pos + this.Data.Length;
        }
        return last_pos;
    }

    /// <summary>
    /// Data position to an element of the internal array
    /// </summary>
    /// <returns>An element of the internal data.</returns>
    /// <param name="pos">Position.</param>
    private uint DataPosToIdx(int pos)
    {
        int last_pos = this.NData(); 

        // Only stored positions are readable; an empty queue throws for every position.
        if((pos < 0)||(pos >= last_pos))
            throw new System.Exception("Unable to get history data at position "+pos);

        // Position 0 is the newest item, just behind Head; larger positions go back in time toward
        // Tail.
        int p1 = this.Head-1-pos;
        if(p1 < 0)
        {
            p1 = p1 + Data.Length;
        }
        return (uint)p1;
    }

    /// <summary>
    /// Get the data at position pos
    /// </summary>
    /// <returns>The data.</returns>
    /// <param name="pos">Position pos.</param>
    public T GetData(int pos)
    {
        return this.Data[this.DataPosToIdx(pos)];
    }

    /// <summary>
    /// Clear this instance.
    /// </summary>
    public void Clear()
    {
        // Old values stay in the array; only the indices reset, so the queue reads as empty.
        this.Tail = 0;
        this.Head = 0;
    }
}
