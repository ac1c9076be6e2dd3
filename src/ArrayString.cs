/*
 * Holds a string as a native array of UTF-16 code units so it can be passed into Unity jobs and
 * compared without managed strings. Each constructor copies its source into a fresh allocation
 * that belongs to the new value, and that value must be released with Dispose. Slice is a view
 * onto the same buffer and handles prefix, suffix, equality and search tests, plus joining pieces
 * into a new ArrayString. A slice is only valid while the buffer it views is undisposed.
 */
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using System;
using UnityEngine;

// A ArrayString is used as a key instead of using a string key.
// It can be created from a string, a char array or a NativeArray to easily integrate with Jobs.

public struct ArrayString: IDisposable
{
	/// <summary>
	/// A default ArrayString has no buffer created, so its Length is 0. Struct copies share this
	/// same buffer.
	/// </summary>
	NativeArray<ushort> chars;

	public ArrayString(string str, Allocator alloc = Allocator.Persistent)
	{
		// Each char becomes one UTF-16 code unit, so a surrogate pair takes two entries.
		// Uninitialized memory is fine here because the loop writes every slot.
		chars = new NativeArray<ushort>(str.Length, alloc, NativeArrayOptions.UninitializedMemory);
		for (int i = 0; i < str.Length; i++)
		{
			chars[i] = str[i];
		}
	}

	public ArrayString(char[] charArray, Allocator alloc = Allocator.Persistent)
	{
		chars = new NativeArray<ushort>(charArray.Length, alloc, NativeArrayOptions.UninitializedMemory);
		for (int i = 0; i < charArray.Length; i++)
		{
			chars[i] = charArray[i];
		}
	}

	public ArrayString(NativeArray<ushort> charArray, Allocator alloc = Allocator.Persistent)
	{
		// The contents are copied into a new allocation rather than aliased, so the caller still
		// owns and disposes the source array.
		chars = new NativeArray<ushort>(charArray, alloc);
	}

	public ArrayString(ushort[] charArray, Allocator alloc = Allocator.Persistent)
	{
		chars = new NativeArray<ushort>(charArray, alloc);
	}

	public ArrayString(ArrayString otherStr, Allocator alloc = Allocator.Persistent)
	{
		// An uncreated source gives an uncreated copy, whose Length is 0 and whose Dispose does
		// nothing.
		if (otherStr.chars.IsCreated)
		{
			chars = new NativeArray<ushort>(otherStr.chars, alloc);
		}
		else
		{
			chars = new NativeArray<ushort>();
		}
	}

	/// <summary>
	/// The contents are left uninitialized, so callers such as Cat must fill every slot.
	/// </summary>
	ArrayString(int size, Allocator alloc = Allocator.Persistent)
	{
		chars = new NativeArray<ushort>(size, alloc, NativeArrayOptions.UninitializedMemory);
	}

	public int Length
	{
		get
		{
			return chars.Length;
		}
	}

	public void Dispose()
	{
		if (chars.IsCreated)
		{
			chars.Dispose();
			// Resetting to default makes a repeated Dispose on this value a no-op. Other copies of
			// the struct still hold the released handle.
			chars = new NativeArray<ushort>();
		}
	}

	// This reads the native array until a terminating null character is detected. The result is the buffer trimmed to exclude the null character.
	// Strings passed in must be null terminated.

	public static ArrayString TrimFrom(NativeArray<ushort> nullTerminatedCharArray, Allocator alloc = Allocator.Persistent)
	{
		int len = nullTerminatedCharArray.Length;
		// If no zero is found, nullLoc ends at len and the whole buffer is copied. For h, i, 0, x
		// the result is the two-character string hi.
		int nullLoc = 0;
		for (; nullLoc < len; nullLoc++)
		{
			if (nullTerminatedCharArray[nullLoc] == 0)
			{
				break;
			}
		}

		var str = new ArrayString();

		// Copy the string
		len = nullLoc;
		str.chars = new NativeArray<ushort>(len, alloc, NativeArrayOptions.ClearMemory);
		for (int i = 0; i < len; i++)
		{
			str.chars[i] = nullTerminatedCharArray[i];
		}

		return str;
	}

	public unsafe override string ToString()
	{
		return new string ((char*)chars.GetUnsafeReadOnlyPtr(), 0, chars.Length);
	}

  	public ushort[] ToArray()
	{
		return chars.ToArray();
	}
  	
  	public int CopyTo(char[] array)
	{
		// Only what fits is copied: five characters into a three-slot array copies three and
		// returns 3.
		int length = Mathf.Min(chars.Length, array.Length);

		for (int i = 0; i < length; ++i)
		{
			array[i] = (char)chars[i];
		}

		return length;
	}

	public char this[int index]
	{
		get
		{
			return (char)chars[index];
		}
	}


	public static ArrayString Cat(ArrayString left, ArrayString right)
	{
		// Left's characters fill indices 0 to left.Length - 1 and right's follow, so joining ab
		// and cd gives abcd. The result is a new allocation that the caller must dispose.
		var str = new ArrayString(left.Length + right.Length);
		int i;
		for (i = 0; i < left.Length; i++)
		{
			str.chars[i] = left[i];
		}
		for (; i < left.Length + right.Length; i++)
		{
			str.chars[i] = right[i-left.Length];
		}

		return str;
	}

	public bool StartsWith(string str)
	{
		if (str.Length > chars.Length)
		{
			return false;
		}
		for (int i = 0; i < str.Length; ++i)
		{
			if (chars[i] != str[i])
			{
				return false;
			}
		}
		return true;
	}

	public bool EndsWith(string str)
	{
		var len = chars.Length;
		if (str.Length > len)
		{
			return false;
		}
		for (int i = 0; i < str.Length; ++i)
		{
			// The comparison runs from the end backwards. For hello and lo, i = 0 checks o against
			// o, then i = 1 checks l against l.
			if (chars[(len - i) - 1] != str[(str.Length - i) - 1])
			{
				return false;
			}
		}
		return true;
	}

	public Slice GetSlice()
	{
		// Slices share this buffer, so disposing the ArrayString invalidates every slice taken
		// from it.
		return new Slice(this, start: 0);
	}

	public Slice GetSlice(int start)
	{
		return new Slice(this, start: start);
	}
	
	public Slice GetSlice(int start, int len)
	{
		return new Slice(this, start: start, len);
	}

	public struct Slice
	{
		NativeSlice<ushort> chars;
	
		public Slice(ArrayString arrayString, int start)
		{
			// The slice covers start through the end, so start 2 on hello gives llo.
			chars = arrayString.chars.Slice(start, arrayString.Length - start);
		}

		public Slice(ArrayString arrayString, int start, int len)
		{
			chars = arrayString.chars.Slice(start, len);
		}

		public int Length
		{
			get
			{
				return chars.Length;
			}
		}

		public unsafe override string ToString()
		{
			return new string((char*)chars.GetUnsafeReadOnlyPtr(), 0, Length);
		}
		
		public char[] ToCharArray()
		{
			var arr = new char[Length];
			CopyTo(arr);
			return arr;
		}

		public int CopyTo(char[] array)
		{
			int length = Mathf.Min(Length, array.Length);

			for (int i = 0; i < length; ++i)
			{
				array[i] = (char)chars[i];
			}

			return length;
		}

		public char this[int index]
		{
			get
			{
				return (char)chars[index];
			}
		}


		public static ArrayString Cat(Slice left, Slice right)
		{
			var str = new ArrayString(left.Length + right.Length);
			int i;
			for (i = 0; i < left.Length; i++)
			{
				str.chars[i] = left[i];
			}
			for (; i < left.Length + right.Length; i++)
			{
				str.chars[i] = right[i-left.Length];
			}

			return str;
		}

		public bool StartsWith(Slice str)
		{
			if (str.Length > Length)
			{
				return false;
			}
			for (int i = 0; i < str.Length; ++i)
			{
				if (chars[i] != str[i])
				{
					return false;
				}
			}
			return true;
		}

		public bool StartsWith(string str)
		{
			if (str.Length > Length)
			{
				return false;
			}
			for (int i = 0; i < str.Length; ++i)
			{
				if (chars[i] != str[i])
				{
					return false;
				}
			}
			return true;
		}

		public bool EndsWith(string str)
		{
			if (str.Length > Length)
			{
				return false;
			}
			for (int i = 0; i < str.Length; ++i)
			{
				if (chars[(Length - i) - 1] != str[(str.Length - i) - 1])
				{
					return false;
				}
			}
			return true;
		}

		public bool EndsWith(Slice str)
		{
			if (str.Length > Length)
			{
				return false;
			}
			for (int i = 0; i < str.Length; ++i)
			{
				if (chars[(Length - i) - 1] != str[(str.Length - i) - 1])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Lengths are checked first, so a length mismatch returns false without comparing any
		/// characters. Two empty values compare equal.
		/// </summary>
		public bool Equals(string str)
		{
			if (str.Length != Length)
			{
				return false;
			}
			for (int i = 0; i < str.Length; ++i)
			{
				if (chars[i] != str[i])
				{
					return false;
				}
			}
			return true;
		}

		public bool Equals(Slice str)
		{
			if (str.Length != Length)
			{
				return false;
			}
			for (int i = 0; i < str.Length; ++i)
			{
				if (chars[i] != str[i])
				{
					return false;
				}
			}
			return true;
		}

		public Slice Substring(int start)
		{
			// Offsets are relative to this slice, not to the underlying ArrayString: Substring(1)
			// on a slice starting at 2 begins at buffer index 3.
			return new Slice { chars = chars.Slice(start) };
		}

		public Slice Substring(int start, int len)
		{
			return new Slice { chars = chars.Slice(start, len) };
		}

		/// <summary>
		/// Returns the first index within this slice, or -1 when the character is absent or the
		/// slice is empty.
		/// </summary>
		public int Find(char c)
		{
			for (int i = 0; i < Length; ++i)
			{
				if (chars[i] == c)
				{
					return i;
				}
			}

			return -1;
		}
	}
}
