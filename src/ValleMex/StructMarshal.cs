/*
 * Reads a struct out of unmanaged memory by walking its public fields in the order reflection
 * returns them and reading each one at a running byte offset. Fields are packed with no alignment
 * padding. Enums, int, uint, long, ulong, float, bool, string and nullable structs are read. A
 * nullable struct is reached through a pointer and read recursively. A field of any other type is
 * skipped without moving the offset.
 */
namespace ValleMex
{
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;

	public static class StructMarshal
	{
		/// <summary>
		///     Helper function to convert a pointer to structure
		/// </summary>
		public static T Read<T>(IntPtr ptr) where T : struct
		{
			// Unboxes the object built by the non-generic overload.
			return (T)Read(ptr, typeof(T));
		}

		public static object Read(IntPtr ptr, Type type)
		{
			// For a struct type this is a boxed value, so SetValue below changes the box itself
			// and the filled-in box is what gets returned.
			var instance = Activator.CreateInstance(type);
			var fields = type.GetFields();
			int offset = 0;

			for (int i = 0; i < fields.Length; ++i)
			{
				var fieldInfo = fields[i];
				var t = fieldInfo.FieldType;
				if (t.IsEnum)
				{
					// Read as a 32-bit integer, while the offset advances by the size of the
					// enum's underlying type, for example 4 bytes for an int-backed enum.
					var value = Marshal.ReadInt32(ptr, offset);
					fieldInfo.SetValue(instance, value);
					offset += Marshal.SizeOf(Enum.GetUnderlyingType(t));
				}
				else if (t == typeof(int))
				{
					var value = Marshal.ReadInt32(ptr, offset);
					fieldInfo.SetValue(instance, value);
					offset += Marshal.SizeOf(t);
				}
				else if (t == typeof(uint))
				{
					var value = (uint)Marshal.ReadInt32(ptr, offset);
					fieldInfo.SetValue(instance, value);
					offset += Marshal.SizeOf(t);
				}
				else if (t == typeof(long))
				{
					var value = Marshal.ReadInt64(ptr, offset);
					fieldInfo.SetValue(instance, value);
					offset += Marshal.SizeOf(t);
				}
				else if (t == typeof(ulong))
				{
					var value = (ulong)Marshal.ReadInt64(ptr, offset);
					fieldInfo.SetValue(instance, value);
					offset += Marshal.SizeOf(t);
				}
				else if (t == typeof(float))
				{
					// Reinterprets the 32 raw bits as an IEEE single, for example raw 0x3F800000
					// gives 1.0f.
					var rawValue = Marshal.ReadInt32(ptr, offset);
					var bytes = BitConverter.GetBytes(rawValue);
					var value = BitConverter.ToSingle(bytes, 0);
					fieldInfo.SetValue(instance, value);
					offset += Marshal.SizeOf(t);
				}
				else if (t == typeof(bool))
				{
					// Only the first byte is examined; any nonzero value counts as true.
					var value = Marshal.ReadByte(ptr, offset) > 0;
					fieldInfo.SetValue(instance, value);

					// bool is 4 bytes, not one byte as expected.
					offset += 4;
				}
				else if (t == typeof(string))
				{
					// The field holds a pointer to a null-terminated ANSI string; the offset then
					// moves by the platform pointer size, 4 or 8 bytes.
					var sptr = Marshal.ReadIntPtr(ptr, offset);
					var value = Marshal.PtrToStringAnsi(sptr);
					fieldInfo.SetValue(instance, value);
					offset += Marshal.SizeOf((object)ptr);
				}
				else if (Nullable.GetUnderlyingType(t) != null)
				{
					// The field holds a pointer to the inner struct; a zero pointer yields null,
					// and otherwise the struct at that address is read recursively.
					var elementType = Nullable.GetUnderlyingType(t);
					var structPtr = Marshal.ReadIntPtr(ptr, offset);
					if (structPtr != IntPtr.Zero)
					{
						var value = Read(structPtr, elementType);
						fieldInfo.SetValue(instance, value);
					}
					else
					{
						fieldInfo.SetValue(instance, null);
					}
					offset += Marshal.SizeOf((object)ptr);
				}
			}

			return instance;
		}
	}
}
