using System;

/// <summary>
/// Queue with fixed lenght combined with a circular buffer.
/// Remove samples automatically if queue is full
/// </summary>
public class CircularQueue<T>
{
	/// <summary>
	/// Queue length (max samples count)
	/// </summary>
	uint length;
	/// <summary>
	/// Queue length (max samples count)
	/// </summary>
	public uint Length { get { return this.length; } }

	T[] Data;
	int Tail;
	int Head;

	/// <summary>
	/// Constructor: defines queue length and alloc circular buffer
	/// </summary>
	public CircularQueue(uint len)
	{
		this.length = len;
		// One spare slot, so Head == Tail always means empty and a full queue holds len items.
		// With len 0 nothing is kept.
		Data = new T[len + 1];
		Tail = 0;
		Head = 0;
	}

	/// <summary>
	/// Add sample to head pos (last sample)
	/// </summary>
	/// <param name="value">sample value</param>
	public void Add(T value)
	{
		Data[Head] = value;
		Head++;
		if (Head >= Data.Length) Head = 0;
		// Head caught up with Tail, so the oldest sample is dropped by moving Tail on.
		if (Head == Tail) Tail++;
		if (Tail >= Data.Length) Tail = 0;
	}

	/// <summary>
	/// Available data count
	/// </summary>
	public int NData()
	{
		// Wrapped count: Head 1, Tail 2, array length 4 gives -1 + 4 = 3.
		int d = Head - Tail;
		if (d < 0) d += Data.Length;
		return d;
	}

	/// <summary>
	/// Convert positional access data to internal buffer index
	/// </summary>
	private uint DataPosToIdx(int pos)
	{
		int n = NData();
		if (pos < 0 || pos >= n)
			throw new Exception("Unable to get history data at position " + pos);
		// pos 0 -> Head-1, pos 1 -> Head-2 etc
		int idx = Head - 1 - pos;
		// handle negative rollover
		if (idx < 0) idx += Data.Length;
		return (uint)idx;
	}

	/// <summary>
	/// Get data with history positional access
	/// pos=0: most recent value, inc positive abs in past at each pos
	/// </summary>
	public T GetData(int pos)
	{
		return Data[DataPosToIdx(pos)];
	}

	/// <summary>
	/// Clear queue
	/// </summary>
	public void Clear()
	{
		Tail = 0;
		Head = 0;
	}
}
