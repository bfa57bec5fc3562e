/*
 * Declares the entry points of the "libwsc" Tuxedo workstation client and of memcpy in msvcrt,
 * with the small managed types that carry their arguments and results. These include a context
 * handle, the fixed head of a TPINIT buffer, an exception built from a Tuxedo error number, a
 * buffer whose type is read back from the library, and the descriptor of an asynchronous call.
 * TPException turns an error number into text through tpstrerror.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace EI.Bea.Tuxedo.ATMI
{
	/// <summary>
	/// The calls of the Tuxedo workstation client library that the wrapper uses.
	/// </summary>
	public class TuxedoATMInterop
	{
		/// <summary>
		/// The name has no extension, so the runtime adds the platform's usual one when it loads
		/// the library.
		/// </summary>
		private const string LIB = "libwsc";

		public delegate void RawUnsolicitedMessageHandler(IntPtr data, LONG len, LONG flags);

		/// <summary>
		/// CharSet.Ansi passes buffer type and subtype names as single-byte C strings.
		/// </summary>
		[DllImport(LIB, CharSet = CharSet.Ansi)]
		public static extern IntPtr tpalloc(string type, string subtype, LONG size);

		[DllImport(LIB)]
		public static extern IntPtr tprealloc(IntPtr ptr, LONG size);

		[DllImport(LIB)]
		public static extern void tpfree(IntPtr ptr);

		[DllImport(LIB, CharSet = CharSet.Ansi)]
		public static extern LONG tptypes(IntPtr ptr, StringBuilder type, StringBuilder subtype);

		[DllImport(LIB)]
		public static extern int tpinit(IntPtr tpinfo);

		[DllImport(LIB)]
		public static extern int tpterm();

		/// <summary>
		/// odata and olen are passed by reference because the library may replace the reply buffer
		/// and sets the reply's length.
		/// </summary>
		[DllImport(LIB, CharSet = CharSet.Ansi)]
		public static extern int tpcall(string svc, IntPtr idata, LONG ilen, ref IntPtr odata, ref LONG olen, LONG flags);

		[DllImport(LIB, CharSet = CharSet.Ansi)]
		public static extern int tpacall(string svc, IntPtr data, LONG len, LONG flags);

		[DllImport(LIB)]
		public static extern int tpgetctxt(out TPCONTEXT_T context, LONG flags);

		[DllImport(LIB)]
		public static extern int tpsetctxt(TPCONTEXT_T context, LONG flags);

		/// <summary>
		/// Reads the error of the last failing ATMI call, so it must be read before another ATMI
		/// call can overwrite it.
		/// </summary>
		[DllImport(LIB)]
		public static extern int gettperrno();

		[DllImport(LIB)]
		public static extern int tperrordetail(LONG flags);

		[DllImport(LIB)]
		public static extern IntPtr tpstrerror(int err);

		[DllImport(LIB, CharSet = CharSet.Ansi)]
		public static extern int tuxputenv(string env);
	}

	public class StdCInterop
	{
		/// <summary>
		/// Cdecl matches the C runtime's calling convention; the return value is dest.
		/// </summary>
		[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr memcpy(IntPtr dest, IntPtr src, int count);
	}

	/// <summary>
	/// Wraps the context handle as an int that can only be read back through the explicit cast.
	/// </summary>
	public struct TPCONTEXT_T
	{
		private int value_;

		public TPCONTEXT_T(int value)
		{
			value_ = value;
		}

		public static explicit operator int(TPCONTEXT_T context)
		{
			return context.value_;
		}
	}

	/// <summary>
	/// The fixed head of a TPINIT buffer; user data follows at dataoff.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	public class TPINIT
	{
		/// <summary>
		/// ByValTStr with SizeConst 32 lays the string inline as 32 bytes including its terminator,
		/// so at most 31 characters are kept.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string usrname;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string cltname;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string passwd;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string grpname;
		public LONG flags;
		public LONG datalen;
		public LONG data;

		/// <summary>
		/// Computed once from the marshaled layout: the four 32-byte strings put it after 128
		/// bytes, plus flags and datalen. User data is written from this offset rather than into
		/// the field.
		/// </summary>
		public static readonly int dataoff = Marshal.OffsetOf(typeof(TPINIT), "data").ToInt32();
	}

	public class TPException : Exception
	{
		private readonly int tperrno_;

		/// <summary>
		/// PtrToStringAnsi copies the C string that tpstrerror returns into the exception message.
		/// </summary>
		private TPException(int tperrno)
			: base(Marshal.PtrToStringAnsi(TuxedoATMInterop.tpstrerror(tperrno)))
		{
			tperrno_ = tperrno;
		}

		public int TPErrno
		{
			get { return tperrno_; }
		}

		/// <summary>
		/// Takes gettperrno when it is called, so it must follow the failing call directly.
		/// </summary>
		public static TPException NewTPException()
		{
			return new TPException(TuxedoATMInterop.gettperrno());
		}

		public static TPException NewTPException(int tperrno)
		{
			return new TPException(tperrno);
		}
	}

	/// <summary>
	/// A buffer of a type the wrapper has no class for.
	/// </summary>
	public class TypedUnknown : TypedBuffer
	{
		/// <summary>
		/// GetTypedBufferInfo is called once for the type and once for the subtype, because each
		/// base-constructor argument has to be a single expression.
		/// </summary>
		internal TypedUnknown(IntPtr buff, long size, BufferPolicy bp)
			: base(TypeOf(buff, Utils.GTBI_USE_TYPE), TypeOf(buff, Utils.GTBI_USE_SUBTYPE), buff, size, bp)
		{
		}

		private static string TypeOf(IntPtr buff, int flag)
		{
			long size;
			string type, subtype;
			Utils.GetTypedBufferInfo(buff, out size, out type, out subtype, flag);
			return flag == Utils.GTBI_USE_TYPE ? type : subtype;
		}
	}

	/// <summary>
	/// The descriptor tpacall returns.
	/// </summary>
	public class AsyncCallDescriptor
	{
		private readonly int cd_;

		internal AsyncCallDescriptor(int cd)
		{
			cd_ = cd;
		}

		public int Descriptor
		{
			get { return cd_; }
		}
	}
}
