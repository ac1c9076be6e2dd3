// Stand-in for Unity's collections (Unity.Collections.LowLevel.Unsafe): raw pointers into native containers. Plain: only what src/ calls.
using System.Runtime.InteropServices;

namespace Unity.Collections.LowLevel.Unsafe
{
	public static class NativeArrayUnsafeUtility
	{
		/// Address of the first element; buffers of plain data are pinned, so it stays valid until Dispose.
		public static unsafe void* GetUnsafeReadOnlyPtr<T>(this NativeArray<T> nativeArray) where T : struct
		{
			if (nativeArray.m_Array == null) throw new System.ObjectDisposedException("The NativeArray has been deallocated.");
			return System.Runtime.CompilerServices.Unsafe.AsPointer(ref MemoryMarshal.GetArrayDataReference(nativeArray.m_Array));
		}
	}

	public static class NativeSliceUnsafeUtility
	{
		/// Address of the slice's first element.
		public static unsafe void* GetUnsafeReadOnlyPtr<T>(this NativeSlice<T> nativeSlice) where T : struct
		{
			if (nativeSlice.m_Array == null) throw new System.ObjectDisposedException("The NativeArray has been deallocated.");
			return System.Runtime.CompilerServices.Unsafe.AsPointer(ref System.Runtime.CompilerServices.Unsafe.Add(ref MemoryMarshal.GetArrayDataReference(nativeSlice.m_Array), nativeSlice.m_Start));
		}
	}
}
