/*
 * Owns or attaches to a native buffer from the Tuxedo ATMI layer, recording its type, subtype,
 * allocated size and data length. A buffer is either allocated here through tpalloc, or built
 * around an existing pointer, where FromRawBuffer asks tptypes for the type and picks a subclass
 * by type name. The BufferPolicy chosen at construction decides whether Dispose frees the memory
 * and whether Resize may reallocate it. Subclasses hook into sends and receives by overriding
 * PreSend and PostReceive, which callers reach through DoPreSend and DoPostReceive.
 */
namespace EI.Bea.Tuxedo.ATMI
{
    using System;
    using System.Text;

    public class TypedBuffer : IDisposable
    {
        private IntPtr buffer_;
        private BufferPolicy bufpolicy_;
        private long datalen_;
        private bool disposed_ = false;
        public const int TMSTYPELEN = 0x10;
        public const int TMTYPELEN = 8;
        private long size_;
        private string subtype_;
        private string type_;

        protected TypedBuffer(string type, string subtype, long size)
        {
            // A zero pointer means allocation failed. The exception is built from the native error
            // state, so it is raised right away before any other interop call.
            this.buffer_ = TuxedoATMInterop.tpalloc(type, subtype, size);
            if (this.buffer_ == IntPtr.Zero)
            {
                throw TPException.NewTPException();
            }
            this.size_ = size;
            this.datalen_ = 0L;
            this.type_ = type;
            this.subtype_ = subtype;
            this.bufpolicy_ = BufferPolicy.Allocate;
        }

        /// <summary>
        /// Wraps an existing pointer without allocating. Data length starts at zero even when the
        /// buffer already holds data.
        /// </summary>
        protected internal TypedBuffer(string type, string subtype, IntPtr buff, long size, BufferPolicy bp)
        {
            this.type_ = type;
            this.subtype_ = subtype;
            this.buffer_ = buff;
            this.size_ = size;
            this.datalen_ = 0L;
            this.bufpolicy_ = bp;
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // AttachFixed buffers are never freed here. The disposed_ check stops a second
            // Dispose, or a later finalizer run, from freeing the same pointer again.
            if (!this.disposed_ && (this.bufpolicy_ != BufferPolicy.AttachFixed))
            {
                TuxedoATMInterop.tpfree(this.buffer_);
            }
            // Runs under every policy, so after disposal Buffer returns IntPtr.Zero and Type and
            // Subtype return null.
            this.SetDisposed();
        }

        public void DoPostReceive()
        {
            this.PostReceive();
        }

        public void DoPreSend()
        {
            this.PreSend();
        }

        ~TypedBuffer()
        {
            this.Dispose(false);
        }

        internal static TypedBuffer FromRawBuffer(IntPtr buff, BufferPolicy bp)
        {
            // Capacity is one more than each maximum name length. Setting Length fills the
            // builders to that length before tptypes writes into them.
            StringBuilder type = new StringBuilder(TMTYPELEN + 1);
            StringBuilder subType = new StringBuilder(TMSTYPELEN + 1);
            type.Length = TMTYPELEN;
            subType.Length = TMSTYPELEN;
            long dataLen = TuxedoATMInterop.tptypes(buff, type, subType);
            // tptypes returns the data length, and a negative value signals an error.
            if (dataLen < 0L)
            {
                throw TPException.NewTPException();
            }
            switch (type.ToString())
            {
                case "CARRAY":
                    return new TypedCArray(buff, dataLen, bp);

                case "STRING":
                    return new TypedString(buff, dataLen, bp);

                case "TPINIT":
                    return new TypedTPINIT(buff, dataLen, bp);
            }
            // Any other type name, including a nonempty subtype under a known type, still maps by
            // type alone. Unrecognised types fall back to TypedUnknown.
            return new TypedUnknown(buff, dataLen, bp);
        }

        protected internal virtual void PostReceive()
        {
        }

        protected internal virtual void PreSend()
        {
        }

        public virtual void Resize(long newsize)
        {
            if (this.bufpolicy_ == BufferPolicy.AttachFixed)
            {
                // Fixed attached buffers may not be reallocated, so this throws before tprealloc
                // is called.
                throw TPException.NewTPException(0x67);
            }
            IntPtr ptr = TuxedoATMInterop.tprealloc(this.buffer_, newsize);
            // On failure buffer_ and size_ keep their old values.
            if (ptr == IntPtr.Zero)
            {
                throw TPException.NewTPException();
            }
            this.buffer_ = ptr;
            this.size_ = newsize;
        }

        internal void SetDisposed()
        {
            this.buffer_ = IntPtr.Zero;
            this.size_ = 0L;
            this.datalen_ = 0L;
            this.type_ = null;
            this.subtype_ = null;
            this.disposed_ = true;
        }

        /// <summary>
        /// Changes only the recorded size. No native reallocation takes place.
        /// </summary>
        internal void SetSize(long newsize)
        {
            this.size_ = newsize;
        }

        public IntPtr Buffer
        {
            get
            {
                return this.buffer_;
            }
        }

        internal long Datalen
        {
            get
            {
                return this.datalen_;
            }
            set
            {
                // Negative lengths are rejected. Zero is allowed and is the starting value.
                if (value < 0L)
                {
                    throw new ArgumentOutOfRangeException();
                }
                this.datalen_ = value;
            }
        }

        public long Size
        {
            get
            {
                return this.size_;
            }
        }

        public string Subtype
        {
            get
            {
                return this.subtype_;
            }
        }

        public string Type
        {
            get
            {
                return this.type_;
            }
        }

        /// <summary>
        /// Allocate is set by the allocating constructor. Attached policies come from callers of
        /// the internal constructor. AttachFixed blocks both freeing and resizing.
        /// </summary>
        public enum BufferPolicy
        {
            AttachFixed,
            AttachAlterable,
            Allocate
        }
    }
}
