namespace ValleMex
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Reads what a native pointer returned by the library points at; a zero pointer reads as null.
	/// </summary>
	public static class NativePtrExtensions
	{
		public static T? As<T>(this IntPtr ptr) where T : struct
		{
			if (ptr == IntPtr.Zero)
			{
				return null;
			}
			return StructMarshal.Read<T>(ptr);
		}

		public static string AsString(this IntPtr ptr)
		{
			if (ptr == IntPtr.Zero)
			{
				return null;
			}
			return Marshal.PtrToStringAnsi(ptr);
		}
	}
}
