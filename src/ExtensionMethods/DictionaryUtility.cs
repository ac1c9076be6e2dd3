/*
 * Extension methods for dictionaries that map a key to a list: they add to, remove from or empty
 * the list for one key.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

namespace ExtensionMethods
{
	public static class DictionaryUtility
	{
		public static void ListAdd<KeyType, ValueType>(this Dictionary<KeyType, List<ValueType>> dict, KeyType key, ValueType val)
		{
			List<ValueType> value;
			// A missing key first gets a new list, so the first add for a key creates its entry.
			if (!dict.TryGetValue(key, out value))
			{
				value = new List<ValueType>();
				dict.Add(key, value);
			}
			value.Add(val);
		}

		public static void ListRemove<KeyType, ValueType>(this Dictionary<KeyType, List<ValueType>> dict, KeyType key, ValueType val)
		{
			List<ValueType> value;
			if (dict.TryGetValue(key, out value))
			{
				value.Remove(val);
				// When the last item goes, the key is dropped too, so the dictionary keeps no
				// empty lists; ListRemoveKeep leaves the empty list in place.
				if (value.Count == 0)
				{
					dict.Remove(key);
				}
			}
		}

		public static void ListRemoveKeep<KeyType, ValueType>(this Dictionary<KeyType, List<ValueType>> dict, KeyType key, ValueType val)
		{
			List<ValueType> value;
			if (dict.TryGetValue(key, out value))
			{
				value.Remove(val);
			}
		}

		/// <summary>
		/// Empties the list but keeps the key; an unknown key is ignored.
		/// </summary>
		public static void ListClear<KeyType, ValueType>(this Dictionary<KeyType, List<ValueType>> dict, KeyType key)
		{
			List<ValueType> value;
			if (dict.TryGetValue(key, out value))
			{
				value.Clear();
			}
		}
	}
}
