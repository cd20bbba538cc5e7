using System;

public static class MathUtils
{
	public static bool FloatEquals(float a, float b)
	{
		return Math.Abs(a - b) < 1e-5f;
	}

	public static int NumberOfSetBits(byte value)
	{
		int count = 0;
		for (int v = value; v != 0; v >>= 1)
		{
			count += v & 1;
		}
		return count;
	}

	/// <summary> The byte with its bit order mirrored (bit 0 becomes bit 7). </summary>
	public static byte ReverseBits(byte value)
	{
		int result = 0;
		for (int i = 0; i < 8; ++i)
		{
			result = (result << 1) | ((value >> i) & 1);
		}
		return (byte)result;
	}
}
