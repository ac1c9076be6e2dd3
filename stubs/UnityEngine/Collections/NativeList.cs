// Stand-in for Unity's collections (Unity.Collections): NativeList and NativeMultiHashMap, over managed storage. Plain: only what src/ calls.
using System;
using System.Collections.Generic;

namespace Unity.Collections
{
	/// A growable list. Copies of the struct share the same list, as in Unity.
	public struct NativeList<T> : IDisposable where T : struct
	{
		sealed class Data
		{
			public T[] items;
			public int length;
		}

		Data m_Data;

		public NativeList(Allocator allocator) : this(1, allocator) { }

		public NativeList(int initialCapacity, Allocator allocator)
		{
			if (initialCapacity < 0) throw new ArgumentOutOfRangeException(nameof(initialCapacity), "Capacity must be >= 0");
			m_Data = new Data { items = NativeArray<T>.NewBuffer(Math.Max(1, initialCapacity)) };
		}

		public bool IsCreated => m_Data != null;

		public int Length => Get().length;

		public T this[int index]
		{
			get { Data d = Get(); CheckIndex(d, index); return d.items[index]; }
			set { Data d = Get(); CheckIndex(d, index); d.items[index] = value; }
		}

		public void Add(T value)
		{
			Data d = Get();
			if (d.length == d.items.Length)
			{
				T[] bigger = NativeArray<T>.NewBuffer(d.items.Length * 2);
				Array.Copy(d.items, bigger, d.length);
				d.items = bigger;
			}
			d.items[d.length++] = value;
		}

		public void Clear() { Get().length = 0; }

		public void Dispose() { m_Data = null; }

		/// A NativeArray view of the list's current elements (it stops seeing them once the list grows).
		public static implicit operator NativeArray<T>(NativeList<T> nativeList)
		{
			Data d = nativeList.Get();
			return new NativeArray<T>(d.items, d.length);
		}

		Data Get()
		{
			if (m_Data == null) throw new ObjectDisposedException("The NativeList has been deallocated.");
			return m_Data;
		}

		static void CheckIndex(Data d, int index)
		{
			if ((uint)index >= (uint)d.length)
				throw new IndexOutOfRangeException($"Index {index} is out of range in NativeList of '{d.length}' Length.");
		}
	}

	/// Where a walk over one key's values in a NativeMultiHashMap has got to.
	public struct NativeMultiHashMapIterator<TKey> where TKey : struct
	{
		internal TKey key;
		internal int nextIndex;
	}

	/// A map from each key to several values. Copies of the struct share the same map, as in Unity.
	/// A key's values come back newest first.
	public struct NativeMultiHashMap<TKey, TValue> : IDisposable where TKey : struct, IEquatable<TKey> where TValue : struct
	{
		Dictionary<TKey, List<TValue>> m_Map;

		public NativeMultiHashMap(int capacity, Allocator allocator)
		{
			m_Map = new Dictionary<TKey, List<TValue>>(capacity);
		}

		public bool IsCreated => m_Map != null;

		public void Add(TKey key, TValue item)
		{
			var map = Get();
			if (!map.TryGetValue(key, out var values))
			{
				values = new List<TValue>();
				map.Add(key, values);
			}
			values.Add(item);
		}

		public bool TryGetFirstValue(TKey key, out TValue item, out NativeMultiHashMapIterator<TKey> it)
		{
			it = new NativeMultiHashMapIterator<TKey> { key = key, nextIndex = -1 };
			if (Get().TryGetValue(key, out var values) && values.Count > 0)
			{
				it.nextIndex = values.Count - 1;
				return TryGetNextValue(out item, ref it);
			}
			item = default;
			return false;
		}

		public bool TryGetNextValue(out TValue item, ref NativeMultiHashMapIterator<TKey> it)
		{
			if (it.nextIndex >= 0 && Get().TryGetValue(it.key, out var values) && it.nextIndex < values.Count)
			{
				item = values[it.nextIndex--];
				return true;
			}
			it.nextIndex = -1;
			item = default;
			return false;
		}

		public void Dispose() { m_Map = null; }

		Dictionary<TKey, List<TValue>> Get()
		{
			if (m_Map == null) throw new ObjectDisposedException("The NativeMultiHashMap has been deallocated.");
			return m_Map;
		}
	}
}
