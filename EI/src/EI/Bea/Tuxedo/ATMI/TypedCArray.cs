/*
 * A Tuxedo CARRAY typed buffer with no subtype, exposed as raw bytes. Reads stop at Datalen, while
 * writes are bounded by the allocated Size and then set Datalen to the count written.
 */
using System;
using System.Runtime.InteropServices;

namespace EI.Bea.Tuxedo.ATMI
{
	public class TypedCArray : TypedBuffer
	{
		public TypedCArray(long size)
			: base("CARRAY", null, size)
		{
		}

		internal TypedCArray(IntPtr buff, long size, BufferPolicy bp)
			: base("CARRAY", null, buff, size, bp) 
		{
		}

		public int GetBytes(byte[] bytes)
		{
			return GetBytes(bytes, bytes.Length);
		}

		public int GetBytes(byte[] bytes, int len)
		{
			// The copy count is the smallest of len, the array length and Datalen. For example, an
			// 8-byte array, len 20 and Datalen 5 give 5 bytes copied.
			int intlen = (len > bytes.Length) ? bytes.Length : len;
			intlen = (intlen > this.Datalen)? (int) this.Datalen : intlen;
			if (intlen <= 0)
				return 0;

			Marshal.Copy(Buffer, bytes, 0, intlen);
			return intlen;
		}

		public long GetLength()
		{
			return Datalen;
		}

		public int PutBytes(byte[] bytes)
		{
			return PutBytes(bytes, bytes.Length);
		}

		public int PutBytes(byte[] bytes, int len)
		{
			int intlen = (len > bytes.Length) ? bytes.Length : len;
			// Writes are clamped to Size, the allocation, rather than to Datalen.
			intlen = (intlen > this.Size)? (int) this.Size : intlen;
			if (intlen <= 0)
				return 0;

			Marshal.Copy(bytes, 0, Buffer, intlen);
			this.Datalen = intlen;
			return intlen;
		}
	}
}
