/*
 * Extension helpers for List<T> that remove items without keeping order, by moving the last item
 * into the gap, and that find a minimum by a float key or by a comparison. The minimum searches
 * return -1 or null on an empty list. Because they use strict less-than, the first of several
 * equal minima wins.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ExtensionMethods
{
	public static class ListUtility
	{
		public delegate int ComparisonDelegate<T>(T a, T b);

		public delegate float ScalarConverter<T>(T a);

		/// <summary>
		/// Removes in constant time by copying the last item into the slot, so order is lost:
		/// [a,b,c,d] with index 1 becomes [a,d,c]. An empty list or a bad index throws from the
		/// indexer.
		/// </summary>
		public static void RemoveSwapAt<T>(this List<T> list, int index)
		{
			list[index] = list[list.Count - 1];
			list.RemoveAt(list.Count - 1);
		}

		/// <summary>
		/// Finds the first item by reference (== on a class type) and swap-removes it, returning
		/// its old index, where the former last item now sits, or -1 if absent.
		/// </summary>
		public static int RemoveSwap<T>(this List<T> list, T val) where T : class
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i] == val)
				{
					list[i] = list[list.Count - 1];
					list.RemoveAt(list.Count - 1);
					return i;
				}
			}
			return -1;
		}

		public static int FindMinimumIndex<T>(this List<T> list, ScalarConverter<T> converter)
		{
			int result = 0;
			if (list.Count == 0)
			{
				return -1;
			}
			float minValue = converter(list[0]);
			for (int i = 1; i < list.Count; i++)
			{
				float value = converter(list[i]);
				if (value < minValue)
				{
					result = i;
					minValue = value;
				}
			}
			return result;
		}

		public static T FindMinimum<T>(this List<T> list, ScalarConverter<T> converter) where T : class
		{
			T minItem = null;
			if (list.Count == 0)
			{
				return null;
			}
			minItem = list[0];
			float minValue = converter(minItem);
			for (int i = 1; i < list.Count; i++)
			{
				float value = converter(list[i]);
				if (value < minValue)
				{
					minItem = list[i];
					minValue = value;
				}
			}
			return minItem;
		}

		/// <summary>
		/// A negative comparer result means the first argument is smaller, as with
		/// Comparison&lt;T&gt;.
		/// </summary>
		public static int FindMinimumIndex<T>(this List<T> list, ComparisonDelegate<T> comparer)
		{
			int result = 0;
			if (list.Count == 0)
			{
				return -1;
			}
			for (int i = 1; i < list.Count; i++)
			{
				if (comparer(list[i], list[result]) < 0)
				{
					result = i;
				}
			}
			return result;
		}

		public static T FindMinimum<T>(this List<T> list, ComparisonDelegate<T> comparer) where T : class
		{
			T minItem = null;
			if (list.Count == 0)
			{
				return null;
			}
			minItem = list[0];
			for (int i = 1; i < list.Count; i++)
			{
				if (comparer(list[i], minItem) < 0)
				{
					minItem = list[i];
				}
			}
			return minItem;
		}

		public static void DebugAdd<T>(this List<T> list, T element)
		{
			Debug.Log("DebugAdd called");
			list.Add(element);
		}
	}
}
