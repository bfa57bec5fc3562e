/*
 * A Tuxedo STRING typed buffer holding null-terminated text in the system default ANSI encoding.
 * Writes always leave room for the terminator, and reads stop at the first null byte.
 */
using System;
using System.Runtime.InteropServices;

namespace EI.Bea.Tuxedo.ATMI
{
	public class TypedString : TypedBuffer
	{
		public TypedString(long size)
			: base("STRING", null, size) 
		{ 
		}

		public TypedString(string str)
			: base("STRING", null, System.Text.Encoding.Default.GetByteCount(str)+1)
		{ 
			PutString(0, str, str.Length);
		}

		internal TypedString(IntPtr buff, long size, BufferPolicy bp)
			: base("STRING", null, buff, size, bp)
		{
		}

		public string GetString()
		{
			// Asks for up to Size - 1 characters, so the result is whatever precedes the first
			// null.
			return GetString(0, (int) Size - 1);
		}

		public string GetString(int start, int len)
		{
			if (start < 0 || start >= Size)
				throw new ArgumentOutOfRangeException();

			if (len <= 0)
				return "";

			IntPtr strptr;

			if (Marshal.SizeOf(Buffer) == 4)
				strptr = new IntPtr(Buffer.ToInt32() + start);
			else
				strptr = new IntPtr(Buffer.ToInt64() + start);

			// Reads up to the first null byte, so len can only shorten the result, never extend
			// it.
			string buf = Marshal.PtrToStringAnsi(strptr);
			if (len >= buf.Length)
				return buf;
			else
				return buf.Substring(0, len);
		}

		public int PutString(string str)
		{
			return PutString(0, str, str.Length);
		}

		public int PutString(int start, string str, int len)
		{
			if (start < 0 || start >= Size)
				throw new ArgumentOutOfRangeException();

			len = (len > str.Length) ? str.Length : len;

			if (len < 0)
				return 0;
			else if (len == 0 && str.Length > 0)
				return 0;

			string copyStr = ((len == str.Length)? str : str.Substring(0, len));
			len = System.Text.Encoding.Default.GetByteCount(copyStr);
			// Caps the byte count at Size - start - 1 so the terminator written below still fits.
			// For example, with Size 10, start 2 and an 11-byte string, 7 bytes go to offsets 2 to
			// 8 and the null goes to offset 9.
			len = (len > Size - start - 1) ? (int) (Size - start - 1) : len;
			if (len <= 0)
				return 0;

			// The unmanaged ANSI copy is freed once the bytes have been copied into the buffer.
			IntPtr str_ptr = Marshal.StringToHGlobalAnsi(copyStr);
			IntPtr dest = Utils.ShiftIntPtr(Buffer, start);
			StdCInterop.memcpy(dest, str_ptr, len);
			Marshal.WriteByte(dest, len, 0);
			Marshal.FreeHGlobal(str_ptr);

			return len;
		}
	}
}
