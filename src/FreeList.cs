using System;

// implements the free list data structure

public abstract class FreeList<T> : IDisposable where T : class
{
	/// <summary>
	/// Each slot is linked through next into either the free chain from mFirstFree or the used
	/// chain from mOldest to mNewest.
	/// </summary>
	struct Entry
	{
		public T instance;
		public int next;
	}

	private int mMaximum;
	private int mUsed;

	private int mFirstFree = -1;
	private int mNewest = -1;
	private int mOldest = -1;

	private Entry[] mEntries;

	protected abstract T CreateInstance();

	//-------------------------------------------------------------------------
	// Public methods

	// allocates entries for maximum objects
	public FreeList(int maximum)
	{
		// At least one slot is needed because AllocateEntries writes entry n - 1.
		if (maximum < 1)
			throw new ArgumentOutOfRangeException("maximum");

		AllocateEntries(maximum);
	}

	// maximum number of instances that will be used
	public int Maximum { get { return mMaximum; } }

	// the total number of instances in use
	public int Used { get { return mUsed; } }

	// the number of unused instances we have
	public int FreeItems { get { return mMaximum - mUsed; } }

	// indicates if any instances are free
	public bool HasFreeItem { get { return mFirstFree != -1; } }

	// returns the least recently retrieved item or null if none exist
	public T Oldest { get { return mOldest == -1 ? null : mEntries[mOldest].instance; } }

	// reserves n items for Get to use, ensuring the 
	// next n calls to get will not fail due to memory allocation
	public void Reserve(int n)
	{
		// For example, with Maximum 10 and Used 7, n may be at most 3.
		if (n > Maximum - Used)
			throw new ArgumentOutOfRangeException("n");

		// Walks the free chain and fills empty slots. It stops early if CreateInstance returns
		// null, so fewer than n slots may be filled.
		for (int i = mFirstFree; n > 0 && i >= 0; --n)
		{
			if (mEntries[i].instance == null)
			{
				T instance = CreateInstance();
				if (instance == null)
					break;

				mEntries[i].instance = instance;
			}

			i = mEntries[i].next;
		}
	}

	// retrieves an object for use and returns it.
	// returns null if none available
	public T Get()
	{
		int i = GetNextFreeEntry();

		if (i == -1)
			return null;

		if (mEntries[i].instance == null)
		{
			T instance = CreateInstance();
			if (instance == null)
			{
				++mUsed;
				RecycleEntry(i);
				return null;
			}

			mEntries[i].instance = instance;
		}

		// Runs on every Get, including for instances that were reused from an earlier recycle.
		ActivateInstance(mEntries[i].instance);

		++mUsed;

		return mEntries[i].instance;
	}

	// returns the instance object to the free list for reuse
	// returns false if item was disposed
	public bool Recycle(T item)
	{
		if (item == null)
			throw new ArgumentNullException("item");

		// Searches the used chain from the oldest entry, so the cost grows with the number of
		// items in use.
		int i = GetUsedEntryFromInstance(item);

		if (i == -1)
			throw new ArgumentOutOfRangeException("item", "The specified item is not being used by this free list. Has it been recycled already?");

		return RecycleEntry(i);
	}

	// recycles the oldest item, same as Recycle(Oldest)
	public void RecycleOldest()
	{
		int i = mOldest;
		if (i != -1)
			RecycleEntry(i);
	}

	// Called by Get after it pulls an instance from the pool.
	// The instance may needs its state reset by called instance.Reset()
	// or other class-specific method if it has one.
	protected virtual void ActivateInstance(T instance)
	{
	}

	// Called by Recycle before it returns an instance to the pool.
	// Returns true if the instance can be safely reused.
	// If returns false, the instance will not be reused.
	protected virtual bool RecycleInstance(T instance)
	{
		return true;
	}

	// called for each instance in Dispose
	protected virtual void DisposeInstance(T instance)
	{
	}

	//-------------------------------------------------------------------------
	// IDisposable

	// calls DisposeInstance for each instance in the list before Dispose returns
	public virtual void Dispose()
	{
		// After Dispose the entries array is null and the list cannot be used again.
		for (int i = 0; i < mEntries.Length; ++i)
		{
			T instance = mEntries[i].instance;
			if (instance != null)
				DisposeInstance(instance);
		}

		mMaximum = 0;
		mUsed = 0;
		mNewest = mOldest = mFirstFree = -1;
		mEntries = null;
	}

	//-------------------------------------------------------------------------
	// Internal methods

	// allocates an n-sized array of handles
	private void AllocateEntries(int n)
	{
		mMaximum = n;
		mEntries = new Entry[n];

		// initialize each entry to index the next free item
		for (int i = 0; i < n - 1; ++i)
		{
			mEntries[i].next = i + 1;
		}

		// initialize the last entry to index no items
		mEntries[n - 1].next = -1;

		// the first object is at index 0
		mFirstFree = 0;
	}

	// advances the free list, retrieving a handle.
	// returns its index, or -1 if none are available.
	private int GetNextFreeEntry()
	{
		if (mFirstFree == -1)
			return -1;

		// take the free list's head
		int i = mFirstFree;
		mFirstFree = mEntries[i].next;
		mEntries[i].next = -1;

		// make this item the used list's tail
		if (mNewest != -1)
			mEntries[mNewest].next = i;

		mNewest = i;

		// if we don't have an oldest we need one
		if (mOldest == -1)
			mOldest = i;

		return i;
	}

	// return the index used by the instance, or -1 if none are active
	private int GetUsedEntryFromInstance(T instance)
	{
		int i = mOldest;
		while (i != -1)
		{
			if (mEntries[i].instance == instance)
				return i;

			i = mEntries[i].next;
		}

		return -1;
	}

	// recycles (or disposes) an entry. will always succeed
	private bool RecycleEntry(int i)
	{
		// Starts as false, so if RecycleInstance throws, the slot is emptied and still freed
		// before the exception propagates.
		bool reuse = false;
		try
		{
			if (mEntries[i].instance != null)
			{
				reuse = RecycleInstance(mEntries[i].instance);
			}
		}
		finally
		{
			if (!reuse)
				mEntries[i].instance = null;

			// If the slot was emptied the pool will call CreateInstance()
			// again to attempt allocation.

			// unlink the entry from the used list
			int prev = -1;
			for (int j = mOldest; j != i; j = mEntries[j].next)
				prev = j;

			if (prev == -1)
				mOldest = mEntries[i].next;
			else
				mEntries[prev].next = mEntries[i].next;

			if (mNewest == i)
				mNewest = prev;

			// make the recycled object the free list's head
			mEntries[i].next = mFirstFree;
			mFirstFree = i;

			--mUsed;
		}

		return reuse;
	}
}
