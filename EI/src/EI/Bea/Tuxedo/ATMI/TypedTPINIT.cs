/*
 * A Tuxedo TPINIT buffer pairing a managed TPINIT structure with optional user data. Properties
 * and SetData change only the managed copies. PreSend marshals them into the native buffer before
 * sending, and PostReceive does the reverse after a buffer is received.
 */
using System;
using System.Runtime.InteropServices;

namespace EI.Bea.Tuxedo.ATMI
{
	public sealed class TypedTPINIT : TypedBuffer
	{
		private byte[] data_;
		private long tb_tpinfo_datalen;
		private TPINIT tpinfo_;

		public const int TPMULTICONTEXTS = 0x00000020; /* enables multiple contexts */
		public const int TPSA_FASTPATH   = 0x00000008; /* use safe fast path */
		public const int TPSA_PROTECTED  = 0x00000010; /* use protected mode */
		public const int TPU_DIP         = 0x00000002; /* install as dip memory */
		public const int TPU_IGN         = 0x00000004; /* ignore unsolicited msgs */
		/// <summary>
		/// Combines the four unsolicited-message bits: 0x1 | 0x2 | 0x4 | 0x40 = 0x47.
		/// </summary>
		public const int TPU_MASK        = TPU_SIG | TPU_DIP | TPU_IGN | 
		                                   TPU_THREAD; /* Unsol message mask */
		public const int TPU_SIG         = 0x00000001; /* signal based */
		public const int TPU_THREAD      = 0x00000040; /* threaded client only */
		/// <summary>
		/// The marshaled size of the bare TPINIT structure, used as the lower bound for every
		/// allocation.
		/// </summary>
		public static readonly int MINSIZE = Marshal.SizeOf(new TPINIT());	/* minimum tpinit size */

		/* constructor for a new TPINIT i.e. to send */
		public TypedTPINIT()
			: this(MINSIZE)
		{ 
		}

		/// <summary>
		/// Sizes below MINSIZE are raised to MINSIZE, then rounded up to a multiple of 8.
		/// </summary>
		public TypedTPINIT(long size)
			: base("TPINIT", null, GP_ROUNDUP8((size > MINSIZE) ? size : MINSIZE))
		{
			tpinfo_ = new TPINIT();
			// Room left for user data after the structure's data offset. SetData rejects longer
			// arrays.
			tb_tpinfo_datalen = GP_ROUNDUP8((size > MINSIZE) ? size : MINSIZE) - TPINIT.dataoff;
		}

		/* constructor for a new TPINIT i.e. when receiving */
		internal TypedTPINIT(IntPtr buff, long size, BufferPolicy bp)
			: base("TPINIT", null, buff, size, bp)
		{
			tpinfo_ = new TPINIT();
		}

		public byte[] GetData()
		{
			// Returns a copy, so callers cannot alter the stored data.
			byte[] bytes = new byte[data_.Length];
			Array.Copy(data_, bytes, data_.Length);
			return bytes;
		}

		internal TPINIT getTPINIT()
		{
			return tpinfo_;
		}

		private static long GP_ROUNDUP8(long size)
		{
			// Adds 7 and clears the low three bits. For example, 13 becomes 20 & ~7 = 16, and 16
			// stays 16.
			return (size + 7) & (~7);
		}

		protected internal override void PostReceive()
		{
			// Fills the managed structure from the native buffer first, because datalen is read
			// from it.
			Marshal.PtrToStructure(Buffer, tpinfo_);
			if ( (int) tpinfo_.datalen > 0 ) {
				data_ = new byte[(int) tpinfo_.datalen];
				Marshal.Copy(Utils.ShiftIntPtr(Buffer, TPINIT.dataoff), data_, 0, (int) tpinfo_.datalen);
			}
		}

		protected internal override void PreSend()
		{
			// The true argument frees nested data of the previous structure at that address before
			// overwriting it. The user data is then placed at TPINIT.dataoff, directly after the
			// fixed fields.
			Marshal.StructureToPtr(tpinfo_, Buffer, true);
			if ( (int) tpinfo_.datalen > 0 ) {
				IntPtr dataptr = Utils.ShiftIntPtr(Buffer, TPINIT.dataoff);
				Marshal.Copy(data_, 0, dataptr, (int) tpinfo_.datalen);
			}
		}

		public void SetData(byte[] data)
		{
			if (data == null)
				throw new ArgumentNullException();

			if (data.Length > tb_tpinfo_datalen)
				throw new IndexOutOfRangeException();

			data_ = new byte[data.Length];
			Array.Copy(data, data_, data.Length);
			// Records the length in the structure so PreSend knows how many bytes to write.
			tpinfo_.datalen = data.Length;
		}

		public static int TPINITNEED(int usrdatalen)
		{
			if (usrdatalen > Marshal.SizeOf(new TPINIT().datalen)) {
				return (TPINIT.dataoff + usrdatalen);
			}
			return MINSIZE;
		}

		public string cltname
		{
			get
			{
				return tpinfo_.cltname;
			}
			set
			{
				tpinfo_.cltname = value;
			}
		}

		public int flags
		{
			get
			{
				return (int) tpinfo_.flags;
			}
			set
			{
				tpinfo_.flags = value;
			}
		}

		public string grpname
		{
			get
			{
				return tpinfo_.grpname;
			}
			set
			{
				tpinfo_.grpname = value;
			}
		}

		public string passwd
		{
			get
			{
				return tpinfo_.passwd;
			}
			set
			{
				tpinfo_.passwd = value;
			}
		}

		public string usrname
		{
			get
			{
				return tpinfo_.usrname;
			}
			set
			{
				tpinfo_.usrname = value;
			}
		}
	}
}
