/*
 * Wraps a single 32-bit int as a value type for reading and writing integers in native memory and
 * for comparing them. Every constructor, conversion and Write overload that takes a long casts it
 * to int and keeps only the low 32 bits, so 0x100000005 is stored as 5. Reading and widening back
 * to long always yields a value in the int range.
 */
namespace EI.Bea.Tuxedo.ATMI
{
    using System;
    using System.Runtime.InteropServices;

    public struct LONG
    {
        /// <summary>
        /// The only state: equality, hashing and every conversion go through this field.
        /// </summary>
        private int value_;

        public override int GetHashCode()
        {
            // Equal values give equal hashes because the hash is the stored int itself.
            return this.value_;
        }

        public override bool Equals(object obj)
        {
            // Only a boxed LONG can compare equal. A boxed int holding the same number returns
            // false here.
            if (obj is LONG)
            {
                LONG slong = (LONG) obj;
                return (this.value_ == slong.value_);
            }
            return false;
        }

        public static long Read(IntPtr ptr, int offset)
        {
            // Reads four bytes at ptr plus offset and sign-extends them to long.
            return Marshal.ReadInt32(ptr, offset);
        }

        public static void Write(IntPtr ptr, int offset, int value)
        {
            Marshal.WriteInt32(ptr, offset, value);
        }

        public static void Write(IntPtr ptr, int offset, long value)
        {
            // Only the low 32 bits are written, so values outside the int range wrap.
            Marshal.WriteInt32(ptr, offset, (int) value);
        }

        public LONG(int value)
        {
            this.value_ = value;
        }

        public LONG(long value)
        {
            this.value_ = (int) value;
        }

        public static bool operator ==(LONG value1, LONG value2)
        {
            return (value1.value_ == value2.value_);
        }

        public static bool operator !=(LONG value1, LONG value2)
        {
            return (value1.value_ != value2.value_);
        }

        public static implicit operator LONG(int value)
        {
            return new LONG(value);
        }

        public static implicit operator LONG(long value)
        {
            return new LONG(value);
        }

        public static implicit operator int(LONG value)
        {
            return value.value_;
        }

        /// <summary>
        /// Always within int range, since the value is widened from the stored int.
        /// </summary>
        public static implicit operator long(LONG value)
        {
            return value.value_;
        }

        public int ToInt32()
        {
            return this.value_;
        }

        public long ToInt64()
        {
            return this.value_;
        }

        public override string ToString()
        {
            return this.value_.ToString();
        }
    }
}
