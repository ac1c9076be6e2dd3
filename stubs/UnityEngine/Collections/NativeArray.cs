// Stand-in for Unity's collections (Unity.Collections): Allocator, NativeArray, NativeSlice and the job attributes, over managed arrays. Plain: only what src/ calls.
using System;
using System.Runtime.CompilerServices;

namespace Unity.Collections
{
	public enum Allocator
	{
		Invalid = 0,
		None = 1,
		Temp = 2,
		TempJob = 3,
		Persistent = 4,
	}

	public enum NativeArrayOptions
	{
		UninitializedMemory = 0,
		ClearMemory = 1,
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
	public sealed class ReadOnlyAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class DeallocateOnJobCompletionAttribute : Attribute { }

	/// A fixed-length buffer. Copies of the struct share the buffer, as in Unity.
	public struct NativeArray<T> : IDisposable where T : struct
	{
		internal T[] m_Array;
		internal int m_Length;

		/// <summary>
		/// This stub ignores the allocator and the options. Every buffer starts zeroed, even with
		/// UninitializedMemory, and Allocator.Invalid or None is accepted. Unity throws an
		/// ArgumentException for those two allocators.
		/// </summary>
		public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
		{
			if (length < 0) throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
			m_Array = NewBuffer(length);
			m_Length = length;
		}

		public NativeArray(T[] array, Allocator allocator)
		{
			if (array == null) throw new ArgumentNullException(nameof(array));
			m_Array = NewBuffer(array.Length);
			m_Length = array.Length;
			Array.Copy(array, m_Array, array.Length);
		}

		public NativeArray(NativeArray<T> array, Allocator allocator)
		{
			if (array.m_Array == null) throw new ObjectDisposedException("The NativeArray has been deallocated.");
			m_Array = NewBuffer(array.m_Length);
			m_Length = array.m_Length;
			Array.Copy(array.m_Array, m_Array, array.m_Length);
		}

		internal NativeArray(T[] buffer, int length)
		{
			m_Array = buffer;
			m_Length = length;
		}

		// Buffers of plain data are pinned, so that the unsafe pointer accessors stay valid.
		internal static T[] NewBuffer(int length) =>
			RuntimeHelpers.IsReferenceOrContainsReferences<T>() ? new T[length] : GC.AllocateArray<T>(length, pinned: true);

		public int Length => m_Length;

		public bool IsCreated => m_Array != null;

		public T this[int index]
		{
			get { CheckIndex(index); return m_Array[index]; }
			set { CheckIndex(index); m_Array[index] = value; }
		}

		void CheckIndex(int index)
		{
			if (m_Array == null) throw new ObjectDisposedException("The NativeArray has been deallocated.");
			if ((uint)index >= (uint)m_Length)
				throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Length}' Length.");
		}

		public void Dispose()
		{
			// Only this copy of the struct loses the buffer, and other copies can still read and
			// write it. In Unity, with its safety checks on, every copy throws once the array is
			// disposed.
			m_Array = null;
			m_Length = 0;
		}

		public T[] ToArray()
		{
			if (m_Array == null) throw new ObjectDisposedException("The NativeArray has been deallocated.");
			var result = new T[m_Length];
			Array.Copy(m_Array, result, m_Length);
			return result;
		}
	}

	/// A window onto part of a NativeArray; it shares the array's buffer.
	public struct NativeSlice<T> where T : struct
	{
		internal T[] m_Array;
		internal int m_Start;
		internal int m_Length;

		// start and length are relative to a window of sourceLength elements from sourceStart.
		internal NativeSlice(T[] array, int sourceStart, int sourceLength, int start, int length)
		{
			if (array == null) throw new ObjectDisposedException("The NativeArray has been deallocated.");
			if (start < 0 || length < 0 || (long)start + length > sourceLength)
				throw new ArgumentException($"Slice start {start} and length {length} do not fit in length {sourceLength}.");
			m_Array = array;
			m_Start = sourceStart + start;
			m_Length = length;
		}

		public static implicit operator NativeSlice<T>(NativeArray<T> array) =>
			new NativeSlice<T>(array.m_Array, 0, array.m_Length, 0, array.m_Length);

		public int Length => m_Length;

		public T this[int index]
		{
			get { CheckIndex(index); return m_Array[m_Start + index]; }
			set { CheckIndex(index); m_Array[m_Start + index] = value; }
		}

		void CheckIndex(int index)
		{
			if ((uint)index >= (uint)m_Length)
				throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Length}' Length.");
		}
	}

	public static class NativeSliceExtensions
	{
		public static NativeSlice<T> Slice<T>(this NativeArray<T> thisArray, int start, int length) where T : struct =>
			new NativeSlice<T>(thisArray.m_Array, 0, thisArray.m_Length, start, length);

		public static NativeSlice<T> Slice<T>(this NativeSlice<T> thisSlice, int start) where T : struct =>
			new NativeSlice<T>(thisSlice.m_Array, thisSlice.m_Start, thisSlice.m_Length, start, thisSlice.m_Length - start);

		public static NativeSlice<T> Slice<T>(this NativeSlice<T> thisSlice, int start, int length) where T : struct =>
			new NativeSlice<T>(thisSlice.m_Array, thisSlice.m_Start, thisSlice.m_Length, start, length);
	}
}
