namespace EI.Bea.Tuxedo.ATMI
{
	using System;

	/// <summary>
	/// Wraps one middleware context; each call first makes this context current on the calling
	/// thread.
	/// </summary>
	public class AppContext
	{
		public const int TPAPPAUTH = 0x2;
		public const int TPNOAUTH = 0x0;
		public const int TPSYSAUTH = 0x1;
		private const int TPSINGLECONTEXT = 0x00000000; /* enables single context */
		private static AppContext the_only_context_ = null;

		private const int TPINVALIDCONTEXT = -1;
		private const int TPNULLCONTEXT = -2;

		/// <summary>
		/// Per-thread record of the context last set, so tpsetctxt runs only when it changes.
		/// </summary>
		[ThreadStaticAttribute]
		private static int context_used_by_current_thread;
		/// <summary>
		/// Thread-static fields start at default on each thread, so this flag marks whether the
		/// cached value is meaningful yet.
		/// </summary>
		[ThreadStaticAttribute]
		private static bool initialized;

		private readonly int context_;
		private UnsolicitedMessageHandler cur_unsolmsghdl_ = null;
		private readonly TuxedoATMInterop.RawUnsolicitedMessageHandler raw_unsolmsghdl_;
		private bool terminated_ = false;

		protected AppContext(TypedTPINIT tpinfo)
		{
			int retcode;
			if (tpinfo == null)
			{
				retcode = TuxedoATMInterop.tpinit(IntPtr.Zero);
			}
			else
			{
				tpinfo.PreSend();
				retcode = TuxedoATMInterop.tpinit(tpinfo.Buffer);
				// Keeps tpinfo and its native buffer alive until tpinit has returned.
				GC.KeepAlive(tpinfo);
			}

			if (retcode < 0)
				throw TPException.NewTPException();

			TPCONTEXT_T context = new TPCONTEXT_T(TPSINGLECONTEXT);
			if (TuxedoATMInterop.tpgetctxt(out context, TPSINGLECONTEXT) < 0)
				throw TPException.NewTPException();                    

			context_ = (int)context;

			// The delegate is stored in a field so it is not collected while native code may still
			// call it.
			raw_unsolmsghdl_ = raw_unsolmsghdl;
		}

		private void raw_unsolmsghdl(IntPtr data, LONG len, LONG flags)
		{
			try
			{
				// Exceptions are swallowed because this runs as a native callback and must not
				// throw back into native code.
				TypedBuffer tb = TypedBuffer.FromRawBuffer(data, TypedBuffer.BufferPolicy.AttachFixed);
				if (cur_unsolmsghdl_ != null)
				{
					tb.Datalen = len;
					cur_unsolmsghdl_(this, tb, flags);
				}
			}
			catch (Exception)
			{
			}
		}

		public static AppContext tpinit(TypedTPINIT tpinfo)
		{
			AppContext ctxt = null;
			try
			{
				ctxt = new AppContext(tpinfo);

				lock (typeof(AppContext))
				{
					// A positive context id means multi-context mode; there no single shared
					// context is cached.
					if (ctxt.context_ > 0)
					{
						// Multi context mode.
						the_only_context_ = null; 
					}
					else if (the_only_context_ == null)
					{
						// Single context mode - first successful tpinit.
						the_only_context_ = ctxt;
					}
					else
					{
						// The result of a subsequent tpinit in single context
						// mode is the same as the remote ATMI.
						return the_only_context_;
					}
				}

				return ctxt;
			}
			catch (TPException e)
			{
				throw e;
			}
		}

		internal void SwitchContext()
		{
			if (terminated_)
				throw TPException.NewTPException(104);

			if (!initialized)
			{
				initialized = true;
				// The invalid id never equals a real context, so the first call on each thread
				// always runs tpsetctxt.
				context_used_by_current_thread = TPINVALIDCONTEXT;
			}

			if (context_used_by_current_thread != context_)
			{
				if (TuxedoATMInterop.tpsetctxt(new TPCONTEXT_T(context_), TPSINGLECONTEXT) < 0)
					throw TPException.NewTPException();
				context_used_by_current_thread = context_;
			}
		}

		private void WrapRawBuffer(ref TypedBuffer tb, IntPtr buff, long datalen, long flags)
		{
			// The middleware may have reallocated the reply buffer; the wrapper must then follow
			// the new pointer.
			if (tb.Buffer.Equals(buff))
			{
				long size;
				string type, subtype;

				// TPNOCHANGE (0x100) in the call flags means the reply type cannot change, so only
				// the size is refreshed.
				if ( (flags & 0x100) != 0 ) 
				{
					if (!Utils.GetTypedBufferInfo(buff, out size, out type, out subtype, Utils.GTBI_USE_SIZE))
						throw TPException.NewTPException();

					tb.SetSize(size);
				}
				else
				{
					if (!Utils.GetTypedBufferInfo(buff, out size, out type, out subtype, Utils.GTBI_USE_SIZE | Utils.GTBI_USE_TYPE | Utils.GTBI_USE_SUBTYPE))
						throw TPException.NewTPException();

					// A reply of another type or subtype needs a new wrapper of the matching
					// class.
					if (!tb.Type.Equals(type) || (tb.Subtype ?? string.Empty) != subtype)
					{
						tb.SetDisposed();
						tb = TypedBuffer.FromRawBuffer(buff, TypedBuffer.BufferPolicy.AttachAlterable);
					}
					else if (size != tb.Size)
					{
						tb.SetSize(size);
					}
				}
			}
			else
			{
				tb.SetDisposed();
				tb = TypedBuffer.FromRawBuffer(buff, TypedBuffer.BufferPolicy.AttachAlterable);
			}

			tb.Datalen = datalen;
		}

		internal static void DealWithInvalidContextState()
		{
			// If tpcall, tpacall, tpterm, or another tuxedo function
			// returns a protocol error with a detail code indicating
			// that the correct context is no longer in use, the thread's
			// context state is undefined. It is treated as NULL context
			// when tpinit has not yet been called, or as the single
			// context when tpinit has been called.
			if (TuxedoATMInterop.gettperrno() == 9
				&& TuxedoATMInterop.tperrordetail(0) == 12)
			{
				if (the_only_context_ == null)
				{
					TuxedoATMInterop.tpsetctxt(new TPCONTEXT_T(TPNULLCONTEXT), TPSINGLECONTEXT);
				}
				else
				{
					// Revert to the single context.
					TuxedoATMInterop.tpsetctxt(new TPCONTEXT_T(TPSINGLECONTEXT), TPSINGLECONTEXT);
				}
			}
		}

		public void tpcall(string svc, TypedBuffer idata, ref TypedBuffer odata, long flags)
		{
			SwitchContext();

			IntPtr odata_ptr;
			idata.PreSend();
			odata_ptr = odata.Buffer;
			LONG odata_len = new LONG(0);
			// odata_ptr is passed by ref because the reply can come back in a different buffer.
			int retval = TuxedoATMInterop.tpcall(svc, idata.Buffer, idata.Datalen, ref odata_ptr, ref odata_len, flags);

			GC.KeepAlive(idata);

			if (retval < 0)
			{
				TPException tpexception = TPException.NewTPException();
				// Errno 11 still returns a reply buffer; it is wrapped before throwing so odata is
				// not left pointing at freed memory.
				if (tpexception.TPErrno == 11
					&& !odata.Buffer.Equals(odata_ptr))
				{
					WrapRawBuffer(ref odata, odata_ptr, odata_len, flags);
					odata.PostReceive();
				}

				// Context cleanup runs after the exception has captured the error state, because
				// the cleanup changes that state.
				DealWithInvalidContextState();

				throw tpexception;
			}

			WrapRawBuffer(ref odata, odata_ptr, odata_len, flags);
			odata.PostReceive();
		}

		public AsyncCallDescriptor tpacall(string svc, TypedBuffer tb, long flags)
		{
			SwitchContext();

			tb.PreSend();
			int retval = TuxedoATMInterop.tpacall(svc, tb.Buffer, tb.Datalen, flags);

			GC.KeepAlive(tb);

			if (retval < 0)
			{
				TPException tpexception = TPException.NewTPException();

				DealWithInvalidContextState();

				throw tpexception;
			}

			return new AsyncCallDescriptor(retval);
		}

		public void tpterm()
		{
			SwitchContext();

			if (TuxedoATMInterop.tpterm() < 0)
				throw TPException.NewTPException();
			
			// Further calls on this object fail in SwitchContext with error 104.
			terminated_ = true;
			lock (typeof(AppContext))
			{
				the_only_context_ = null; // prevents acquiring another thread's context
			}
		}
	}
}
