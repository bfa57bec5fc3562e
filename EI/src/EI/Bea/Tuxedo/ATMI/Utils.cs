/*
 * Static helpers for native Tuxedo calls. They set environment values, offset pointers, and read a
 * typed buffer's size, type and subtype through tptypes.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace EI.Bea.Tuxedo.ATMI
{
	class Utils
	{
		public static void tuxputenv(string env)
		{
			// A nonzero native result is reported as OutOfMemoryException.
			if (TuxedoATMInterop.tuxputenv(env) != 0)
				throw new OutOfMemoryException();
		}

		internal static IntPtr ShiftIntPtr(IntPtr ptr, long offset)
		{
			// Chooses 32-bit or 64-bit arithmetic from the pointer size of the running process.
			if (Marshal.SizeOf(ptr) == 4)
				return new IntPtr(ptr.ToInt32() + (int)offset);
			else
				return new IntPtr(ptr.ToInt64() + offset);
		}

		public const int GTBI_USE_SIZE = 0x00000001;
		public const int GTBI_USE_TYPE = 0x00000002;
		public const int GTBI_USE_SUBTYPE = 0x00000004;

		internal static Boolean GetTypedBufferInfo(IntPtr buffer, out long size, out string type, out string stype, int flags)
		{
			StringBuilder strbuf_type;
			if ( (flags & GTBI_USE_TYPE) != 0 )
			{
				strbuf_type = new StringBuilder(TypedBuffer.TMTYPELEN + 1);
				// Setting Length gives the native call TMTYPELEN writable characters. Without this
				// the builder would be empty.
				strbuf_type.Length = TypedBuffer.TMTYPELEN;
			}
			else
			{
				strbuf_type = null;
			}

			StringBuilder strbuf_stype;
			if ( (flags & GTBI_USE_SUBTYPE) != 0 )
			{
				strbuf_stype = new StringBuilder(TypedBuffer.TMSTYPELEN + 1);
				strbuf_stype.Length = TypedBuffer.TMSTYPELEN;
			}
			else
			{
				strbuf_stype = null;
			}

			// Passes null for parts that were not requested, and the native side skips them.
			long tmptsize = TuxedoATMInterop.tptypes(buffer, strbuf_type, strbuf_stype);

			// On a negative result all outputs are cleared and the method returns false. Callers
			// such as AppContext then raise a TPException.
			if (tmptsize < 0)
			{
				size = 0;
				type = null;
				stype = null;
				return false;
			}

			// Outputs whose flag was not requested come back as 0 or null even when the call
			// succeeds.
			size = ((flags & GTBI_USE_SIZE) != 0)? tmptsize : 0;
			type = ((flags & GTBI_USE_TYPE) != 0)? strbuf_type.ToString() : null;
			stype = ((flags & GTBI_USE_SUBTYPE) != 0)? strbuf_stype.ToString() : null;
			return true;
		}
	}
}
