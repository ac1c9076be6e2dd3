using TMPro;

/// <summary>
/// Reusable character buffer: text is built in place and handed on without making a string. A
/// fixed-capacity buffer never reallocates and drops characters past its capacity; otherwise the
/// buffer doubles when full.
/// </summary>
public class StringFast
{
	private char[] buffer;

	private int length;

	private readonly bool fixedCapacity;

	public StringFast(int capacity)
		: this(capacity, false)
	{
	}

	public StringFast(int capacity, bool fixedCapacity)
	{
		buffer = new char[capacity];
		this.fixedCapacity = fixedCapacity;
	}

	public void Clear()
	{
		length = 0;
	}

	public StringFast Set(string str)
	{
		Clear();
		return Append(str);
	}

	public StringFast Set(int value)
	{
		Clear();
		return Append(value);
	}

	public StringFast Append(char c)
	{
		if (length == buffer.Length)
		{
			if (fixedCapacity)
			{
				return this;
			}
			System.Array.Resize(ref buffer, System.Math.Max(1, buffer.Length * 2));
		}
		buffer[length++] = c;
		return this;
	}

	public StringFast Append(string str)
	{
		if (str != null)
		{
			for (int i = 0; i < str.Length; i++)
			{
				Append(str[i]);
			}
		}
		return this;
	}

	public StringFast Append(char[] chars, int count)
	{
		for (int i = 0; i < count; i++)
		{
			Append(chars[i]);
		}
		return this;
	}

	public StringFast Append(int value)
	{
		// Written from the highest digit down; a long keeps int.MinValue from overflowing when
		// negated.
		long v = value;
		if (v < 0)
		{
			Append('-');
			v = -v;
		}
		long div = 1;
		while (div * 10 <= v)
		{
			div *= 10;
		}
		for (; div > 0; div /= 10)
		{
			Append((char)('0' + (int)(v / div % 10)));
		}
		return this;
	}

	/// <summary>
	/// Gives the buffer itself, which can be longer than the text; the return value is the text's
	/// length.
	/// </summary>
	public int GetInternalBuffer(out char[] internalBuffer)
	{
		internalBuffer = buffer;
		return length;
	}

	public void SetToTextMeshPro(TextMeshPro textMesh)
	{
		textMesh.SetCharArray(buffer, 0, length);
	}

	public override string ToString()
	{
		return new string(buffer, 0, length);
	}
}
