// Stand-in for Unity's collections (Unity.Collections): the List<T> extension src/ calls. Plain: only what src/ calls.
using System.Collections.Generic;

namespace Unity.Collections
{
	public static class ListExtensions
	{
		/// Removes the item at index by moving the last item into its place (the order changes).
		public static void RemoveAtSwapBack<T>(this List<T> list, int index)
		{
			int last = list.Count - 1;
			list[index] = list[last];
			list.RemoveAt(last);
		}
	}
}
