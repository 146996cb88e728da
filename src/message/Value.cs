/*
 * Gives typed read and write access to one field inside a message's raw data block.
 * Value.initValue picks a subclass from the field's type code, and each subclass overrides only
 * the conversions its storage format supports, while the base versions throw CGateException with
 * BadCast. Every accessor that touches data first seeks the parent message's Data to the field's
 * offset. It then dereferences a pointer at that position (fixed-width integers, double, 'a', raw
 * bytes), passes Reader or Writer to P2TypeParser or P2TypeComposer (BCD, text, time), or, for the
 * base type, asks native cg_getstr for a string. Conversions between integer widths go through
 * System.Convert, so out-of-range values raise OverflowException instead of wrapping.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ru.torreren.cgate.message
{
    /// <summary>
    /// Base of all field accessors, and the fallback for type codes initValue does not recognise.
    /// Such a field can only be read with asString; every other conversion and every set overload
    /// throws BadCast. A Value holds no copy of the data, only the message and the field
    /// description, so each read reflects the message's current bytes.
    /// </summary>
    public class Value
    {
        /// <summary>
        /// Code page 1251 from CGate, which registers CodePagesEncodingProvider before its first
        /// use, so this works on runtimes other than .NET Framework too.
        /// </summary>
        static private Encoding enc1251 = CGate.Encoding1251;

        /// <summary>
        /// Message whose Data, Reader and Writer hold the field's bytes. Values created for the
        /// same message share its Data position, which is why every access seeks again first.
        /// </summary>
        protected Message _parent = null;
        /// <summary>
        /// Describes the field: Offset locates it in Data, Type and TypeDecriptor select its
        /// format, and Size and Name are used by ValueB and in error messages.
        /// </summary>
        protected FieldDesc    _fielddesc = null;

        [DllImport(CGate.CGDLL, CallingConvention = CallingConvention.Cdecl)]
        static extern internal uint cg_getstr
        (
            [MarshalAs(UnmanagedType.LPStr)] string type,
            IntPtr data,
            IntPtr buffer,
            ref UInt64 buffer_size
        );

        /// <summary>
        /// Moves the shared Data position to this field's Offset so PositionPointer addresses the
        /// field's first byte. A read or write that skipped this would act on whatever position the
        /// last access left behind.
        /// </summary>
        protected void setupPosition()
        {
            _parent.Data.Position = (long)_fielddesc.Offset;
        }

        /// <summary>
        /// Only stores both references; no data is read until an accessor is called.
        /// </summary>
        public Value(Message parent, FieldDesc fielddesc)
        {
            _parent = parent;
            _fielddesc = fielddesc;
        }

        public FieldDesc desc
        {
            get { return _fielddesc; }
        }

        /// <summary>
        /// Maps the descriptor's type code to an accessor class: signed and unsigned 1, 2, 4 and 8
        /// byte integers, c text, b raw bytes, d and s both as BCD, t time, f double and a single
        /// character.
        /// </summary>
        static public Value initValue(Message parent, FieldDesc desc)
        {
            switch (desc.TypeDecriptor.Type)
            {
                case FieldDescType.TypeEnum.i1: return new ValueI1(parent, desc);
                case FieldDescType.TypeEnum.i2: return new ValueI2(parent, desc);
                case FieldDescType.TypeEnum.i4: return new ValueI4(parent, desc);
                case FieldDescType.TypeEnum.i8: return new ValueI8(parent, desc);

                case FieldDescType.TypeEnum.u1: return new ValueU1(parent, desc);
                case FieldDescType.TypeEnum.u2: return new ValueU2(parent, desc);
                case FieldDescType.TypeEnum.u4: return new ValueU4(parent, desc);
                case FieldDescType.TypeEnum.u8: return new ValueU8(parent, desc);
                    
                case FieldDescType.TypeEnum.c: return new ValueCXX(parent, desc);
                case FieldDescType.TypeEnum.b: return new ValueB(parent, desc);
                    
                case FieldDescType.TypeEnum.d: return new ValueBCD(parent, desc);
                case FieldDescType.TypeEnum.s: return new ValueBCD(parent, desc);
                case FieldDescType.TypeEnum.t: return new ValueT(parent, desc);
                case FieldDescType.TypeEnum.f: return new ValueF(parent, desc);
               
                case FieldDescType.TypeEnum.a: return new ValueA(parent, desc);
            }
        
            // Unrecognised codes still get an accessor, so asString through cg_getstr stays usable
            // for them.
            return new Value(parent, desc); 
        }

        /// <summary>
        /// Asks the native library to format the field, trying a 1024-byte buffer first and
        /// retrying once with a buffer of the reported size when that one is too small.
        /// </summary>
        public unsafe virtual string asString()
        {
            setupPosition(); // seek to data position
  
            // Fits most formatted values, so the common case needs a single native call.
            byte[] buffer = new byte[1024];
            UInt64 buffer_length = (UInt64)buffer.Length;
            uint error;
        
            // Taken once after the seek; the retry below reuses it without seeking again.
            IntPtr data = (IntPtr)_parent.Data.PositionPointer;

            // The native call stays inside the fixed block, while the buffer is pinned.
            fixed (byte* buf = buffer)
            {
                // buffer_length goes in as 1024 and comes back as the bytes written or, on
                // BufferTooSmall, as the size required.
                error = cg_getstr(_fielddesc.Type, data, (IntPtr)buf, ref buffer_length);
            }
            
            // Example: a result needing 1500 bytes returns BufferTooSmall with buffer_length 1500;
            // the retry allocates exactly 1500 bytes and passes that as the capacity.
            if (error == (uint) ErrorCode.BufferTooSmall)
            {
                // The first call overwrote buffer_length with the size required, so the new array
                // matches it.
                byte[] bufferAllocated = new byte[buffer_length];
                buffer_length = (UInt64)bufferAllocated.Length;

                fixed (byte* buf = bufferAllocated)
                {
                    error = cg_getstr(_fielddesc.Type, data, (IntPtr)buf, ref buffer_length);
                }
                // If the retry fails too, control falls through to the Ok check below, which also
                // fails, and the exception is thrown.
                if (error == (uint) ErrorCode.Ok)
                {
                    // The reported length is taken to include a terminating zero byte, so one byte
                    // less is decoded: a length of 5 yields 4 characters. Bytes are decoded as
                    // code page 1251.
                    return enc1251.GetString(bufferAllocated, 0, (int)buffer_length - 1);
                }
            }

            if (error == (uint) ErrorCode.Ok)
            {
                return enc1251.GetString(buffer, 0, (int)buffer_length - 1);
            }

            // Reached for any error other than a BufferTooSmall that the retry resolved; the
            // native code is replaced by Internal.
            throw new CGateException((uint) ErrorCode.Internal, "Can't represent field \"" + _fielddesc.Name + "\" as string");
        }
        /// <summary>
        /// These base conversions all throw BadCast naming the field. Subclasses override only
        /// those their storage can satisfy, so an unsupported request fails at call time instead of
        /// returning a guessed value.
        /// </summary>
        public virtual sbyte asSByte()
        {
            throw new CGateException((uint)ErrorCode.BadCast, "Can't cast field \"" + _fielddesc.Name + "\" as signed byte");
        }
        public virtual byte asByte()
        {
            throw new CGateException((uint)ErrorCode.BadCast, "Can't cast field \"" + _fielddesc.Name + "\" as unsigned byte");
        }
        public virtual short asShort()
        {
            throw new CGateException((uint)ErrorCode.BadCast, "Can't cast field \"" + _fielddesc.Name + "\" as signed short");
        }

        public virtual ushort asUShort()
        {
            throw new CGateException((uint)ErrorCode.BadCast, "Can't cast field \"" + _fielddesc.Name + "\" as unsigned short");
        }

        public virtual int asInt()
        {
            throw new CGateException((uint)ErrorCode.BadCast, "Can't cast field \"" + _fielddesc.Name + "\" as signed int");
        }

        public virtual uint asUInt()
        {
            throw new CGateException((uint)ErrorCode.BadCast, "Can't cast field \"" + _fielddesc.Name + "\" as unsigned int");
        }

        public virtual long asLong()
        {
            throw new CGateException((uint)ErrorCode.BadCast, "Can't cast field \"" + _fielddesc.Name + "\" as signed long");
        }

        public virtual ulong asULong()
        {
            throw new CGateException((uint)ErrorCode.BadCast, "Can't cast field \"" + _fielddesc.Name + "\" as unsigned long");
        }

        public virtual double asDouble()
        {
            throw new CGateException((uint)ErrorCode.BadCast, "Can't cast field \"" + _fielddesc.Name + "\" as double");
        }

        public virtual byte[] asBytes()
        {
            throw new CGateException((uint)ErrorCode.BadCast, "Can't cast field \"" + _fielddesc.Name + "\" as byte[]");
        }

        public virtual DateTime asDateTime()
        {
            throw new CGateException((uint)ErrorCode.BadCast, "Can't cast field \"" + _fielddesc.Name + "\" as DateTime");
        }

        public virtual decimal asDecimal()
        {
            throw new CGateException((uint)ErrorCode.BadCast, "Can't cast field \"" + _fielddesc.Name + "\" as Decimal");
        }

        /// <summary>
        /// The set overloads likewise all throw BadCast in the base; a field is writable from a
        /// given type only if its subclass overrides that overload.
        /// </summary>
        public virtual void set(string val)
        {
            throw new CGateException((uint)ErrorCode.BadCast, "Can't set field \"" + _fielddesc.Name + "\" from String");
        }

        public virtual void set(sbyte val)
        {
            throw new CGateException((uint)ErrorCode.BadCast, "Can't set field \"" + _fielddesc.Name + "\" from signed byte");
        }

        public virtual void set(byte val)
        {
            throw new CGateException((uint)ErrorCode.BadCast, "Can't set field \"" + _fielddesc.Name + "\" from unsigned byte");
        }

        public virtual void set(short val)
        {
            throw new CGateException((uint)ErrorCode.BadCast, "Can't set field \"" + _fielddesc.Name + "\" from signed short");
        }

        public virtual void set(ushort val)
        {
            throw new CGateException((uint)ErrorCode.BadCast, "Can't set field \"" + _fielddesc.Name + "\" from unsigned short");
        }

        public virtual void set(int val)
        {
            throw new CGateException((uint)ErrorCode.BadCast, "Can't set field \"" + _fielddesc.Name + "\" from signed int");
        }

        public virtual void set(uint val)
        {
            throw new CGateException((uint)ErrorCode.BadCast, "Can't set field \"" + _fielddesc.Name + "\" from unsigned int");
        }

        public virtual void set(long val)
        {
            throw new CGateException((uint)ErrorCode.BadCast, "Can't set field \"" + _fielddesc.Name + "\" from signed long");
        }

        public virtual void set(ulong val)
        {
            throw new CGateException((uint)ErrorCode.BadCast, "Can't set field \"" + _fielddesc.Name + "\" from unsigned long");
        }

        public virtual void set(Decimal val)
        {
            throw new CGateException((uint)ErrorCode.BadCast, "Can't set field \"" + _fielddesc.Name + "\" from decimal");
        }

        /// <summary>
        /// Takes an unscaled integer plus a count of decimal digits; only ValueBCD overrides it.
        /// </summary>
        public virtual void set(long val, byte scale)
        {
            throw new CGateException((uint)ErrorCode.BadCast, "Can't set field \"" + _fielddesc.Name + "\" from long integer part and scale");
        }

        public virtual void set(double val)
        {
            throw new CGateException((uint)ErrorCode.BadCast, "Can't set field \"" + _fielddesc.Name + "\" from double");
        }

        public virtual void set(DateTime dt)
        {
            throw new CGateException((uint)ErrorCode.BadCast, "Can't set field \"" + _fielddesc.Name + "\" from DateTime");
        }

        public virtual void set(byte[] val)
        {
            throw new CGateException((uint)ErrorCode.BadCast, "Can't set field \"" + _fielddesc.Name + "\" from byte[]");
        }
    }

    /// <summary>
    /// One-byte signed integer. asSByte and set(sbyte) are the only members that touch memory; all
    /// other overloads route through them with System.Convert.
    /// </summary>
    public class ValueI1 : Value
    {
        public ValueI1(Message parent, FieldDesc fielddesc) : base(parent, fielddesc) { }

        public override unsafe sbyte asSByte()
        {
            setupPosition();
            // Reads the single byte at the field's position as sbyte.
            return *(sbyte*)_parent.Data.PositionPointer;
        }

        /// <summary>
        /// Convert.ToByte throws OverflowException for negative values such as -1 rather than
        /// returning 255; the other unsigned conversions behave the same.
        /// </summary>
        public override byte asByte()
        {
            return Convert.ToByte(asSByte());
        }

        public override Int16 asShort()
        {
            return Convert.ToInt16(asSByte());
        }

        public override UInt16 asUShort()
        {
            return Convert.ToUInt16(asSByte());
        }

        public override Int32 asInt()
        {
            return Convert.ToInt32(asSByte());
        }

        public override UInt32 asUInt()
        {
            return Convert.ToUInt32(asSByte());
        }

        public override Int64 asLong()
        {
            return Convert.ToInt64(asSByte());
        }

        public override UInt64 asULong()
        {
            return Convert.ToUInt64(asSByte());
        }
 
        /// <summary>
        /// Implicit widening; every sbyte is exact as a double.
        /// </summary>
        public override double asDouble()
        {
            return asSByte();
        }

        public override unsafe void set(sbyte val)
        {
            setupPosition(); // seek to data position
            *(sbyte*)_parent.Data.PositionPointer = val;
        }

        /// <summary>
        /// Convert.ToSByte rejects values outside -128..127 with OverflowException, so set(200)
        /// fails instead of storing -56.
        /// </summary>
        public override void set(byte val)
        {
            set(Convert.ToSByte(val));
        }

        public override void set(Int16 val)
        {
            set(Convert.ToSByte(val));
        }

        public override void set(UInt16 val)
        {
            set(Convert.ToSByte(val));
        }

        public override void set(Int32 val)
        {
            set (Convert.ToSByte(val));
        }

        public override void set(UInt32 val)
        {
            set(Convert.ToSByte(val));
        }

        public override void set(Int64 val)
        {
            set(Convert.ToSByte(val));
        }

        public override void set(UInt64 val)
        {
            set(Convert.ToSByte(val));
        }

        /// <summary>
        /// Convert.ToSByte on a double rounds to the nearest integer with ties to even: 2.5 stores
        /// 2, 3.5 stores 4.
        /// </summary>
        public override void set(double val)
        {
            set (Convert.ToSByte(val));
        }
    }

   
    /// <summary>
    /// One-byte unsigned integer; asByte and set(byte) are the memory accessors, and the rest
    /// convert through them.
    /// </summary>
    public class ValueU1 : Value
    {
        public ValueU1(Message parent, FieldDesc fielddesc) : base(parent,fielddesc) {}
        
        /// <summary>
        /// Stored values 128..255 make Convert.ToSByte throw OverflowException.
        /// </summary>
        public override sbyte asSByte()
        {
            return Convert.ToSByte(asByte());
        }
      
        public override unsafe byte asByte()
        {
            setupPosition();
            return *_parent.Data.PositionPointer;
        }

        public override Int16 asShort()
        {
            return Convert.ToInt16(asByte());
        }

        public override UInt16 asUShort()
        {
            return Convert.ToUInt16(asByte());
        }

        public override Int32 asInt()
        {
            return Convert.ToInt32(asByte());
        }

        public override UInt32 asUInt()
        {
            return Convert.ToUInt32(asByte());
        }

        public override Int64 asLong()
        {
            return Convert.ToInt64(asByte());
        }

        public override UInt64 asULong()
        {
            return Convert.ToUInt64(asByte());
        }

        public override double asDouble()
        {
            return asByte();
        }

        /// <summary>
        /// Negative input such as -1 throws OverflowException in Convert.ToByte.
        /// </summary>
        public override void set(sbyte val)
        {
            set(Convert.ToByte(val));
        }

        public override unsafe void set(byte val)
        {
            setupPosition(); // seek to data position
            *_parent.Data.PositionPointer = val;
        }

        public override void set(Int16 val)
        {
            set(Convert.ToByte(val));
        }

        public override void set(UInt16 val)
        {
            set(Convert.ToByte(val));
        }

        public override void set(Int32 val)
        {
            set(Convert.ToByte(val));
        }

        public override void set(UInt32 val)
        {
            set(Convert.ToByte(val));
        }

        public override void set(Int64 val)
        {
            set(Convert.ToByte(val));
        }

        public override void set(UInt64 val)
        {
            set(Convert.ToByte(val));
        }

        public override void set(double val)
        {
            set(Convert.ToByte(val));
        }
    }

    /// <summary>
    /// Two-byte signed integer read and written through an Int16 pointer, so in the machine's byte
    /// order; asShort and set(Int16) touch memory.
    /// </summary>
    public class ValueI2 : Value
    {
        public ValueI2(Message parent, FieldDesc fielddesc) : base(parent,fielddesc) {}

        public override sbyte asSByte()
        {
            return Convert.ToSByte(asShort());
        }

        public override byte asByte()
        {
            return Convert.ToByte(asShort());
        }

        public override unsafe Int16 asShort()
        {
            setupPosition();
            return *(Int16*)_parent.Data.PositionPointer;
        }

        /// <summary>
        /// Negative stored values make this conversion throw OverflowException.
        /// </summary>
        public override UInt16 asUShort()
        {
             return Convert.ToUInt16(asShort());
        }

        public override Int32 asInt()
        {
             return Convert.ToInt32(asShort());
        }

        public override UInt32 asUInt()
        {
            return Convert.ToUInt32(asShort()); 
        }

        public override Int64 asLong()
        {
             return Convert.ToInt64(asShort());
        }

        public override UInt64 asULong()
        {
            return Convert.ToUInt64(asShort());
        }

        public override double asDouble()
        {
             return asShort();
        }

  
        public override void set(sbyte val)
        {
            set(Convert.ToInt16(val));
        }

        public override void set(byte val)
        {
            set(Convert.ToInt16(val));
        }

        public override unsafe void set(Int16 val)
        {
            setupPosition(); // seek to data position
            *(Int16*)_parent.Data.PositionPointer = val;
        }

        public override void set(UInt16 val)
        {
            set(Convert.ToInt16(val));
        }

        /// <summary>
        /// Accepts -32768..32767; 40000 throws OverflowException before anything is written.
        /// </summary>
        public override void set(Int32 val)
        {
            set(Convert.ToInt16(val));
        }

        public override void set(UInt32 val)
        {
            set(Convert.ToInt16(val));
        }

        public override void set(Int64 val)
        {
            set(Convert.ToInt16(val));
        }

       
        public override void set(UInt64 val)
        {
            set(Convert.ToInt16(val));
        }

        public override void set(double val)
        {
            set(Convert.ToInt16(val));
        }
    }

    /// <summary>
    /// Two-byte unsigned integer; asUShort and set(UInt16) are the memory accessors.
    /// </summary>
    public class ValueU2 : Value
    {
        public ValueU2(Message parent, FieldDesc fielddesc) : base(parent,fielddesc) {}

        public override sbyte asSByte()
        {
            return Convert.ToSByte(asUShort());
        }

        public override  byte asByte()
        {
            return Convert.ToByte(asUShort());
        }

        /// <summary>
        /// Stored values above 32767 throw OverflowException.
        /// </summary>
        public override Int16 asShort()
        {
            return Convert.ToInt16(asUShort());
        }

        public override unsafe UInt16 asUShort()
        {
            setupPosition();
            return *(UInt16*)_parent.Data.PositionPointer;
        }

        public override Int32 asInt()
        {
            return Convert.ToInt32(asUShort());
        }

        public override UInt32 asUInt()
        {
            return Convert.ToUInt32(asUShort());
        }

        public override Int64 asLong()
        {
            return Convert.ToInt64(asUShort());
        }

        public override UInt64 asULong()
        {
            return Convert.ToUInt64(asUShort());
        }

        public override double asDouble()
        {
            return asUShort();
        }

        public override void set(sbyte val)
        {
            set(Convert.ToUInt16(val));
        }

        public override void set(byte val)
        {
            set(Convert.ToUInt16(val));
        }

        /// <summary>
        /// A negative short throws OverflowException rather than being stored as its bit pattern.
        /// </summary>
        public override void set(Int16 val)
        {
            set(Convert.ToUInt16(val));
        }

        public override unsafe void set(UInt16 val)
        {
            setupPosition(); // seek to data position
            *(UInt16*)_parent.Data.PositionPointer = val;
        }

        public override void set(Int32 val)
        {
            set(Convert.ToUInt16(val));
        }

        public override void set(UInt32 val)
        {
            set(Convert.ToUInt16(val));
        }

        public override void set(Int64 val)
        {
            set(Convert.ToUInt16(val));
        }

        public override void set(UInt64 val)
        {
            set(Convert.ToUInt16(val));
        }

        public override void set(double val)
        {
            set(Convert.ToUInt16(val));
        }
    }

    /// <summary>
    /// Four-byte signed integer accessed through an Int32 pointer at the field's position; asInt
    /// and set(Int32) touch memory.
    /// </summary>
    public class ValueI4 : Value
    {
        public ValueI4(Message parent, FieldDesc fielddesc) : base(parent,fielddesc) {}

        public override sbyte asSByte()
        {
            return Convert.ToSByte(asInt());
        }

        public override byte asByte()
        {
            return Convert.ToByte(asInt());
        }

        public override Int16 asShort()
        {
            return Convert.ToInt16(asInt());
        }

        public override UInt16 asUShort()
        {
            return Convert.ToUInt16(asInt());
        }

        public override unsafe Int32 asInt()
        {
            setupPosition();
            return *(Int32*)_parent.Data.PositionPointer;
        }

        /// <summary>
        /// A stored -1 makes this throw OverflowException.
        /// </summary>
        public override UInt32 asUInt()
        {
            return Convert.ToUInt32(asInt());
        }

        public override Int64 asLong()
        {
            return Convert.ToInt64(asInt());
        }

        public override UInt64 asULong()
        {
            return Convert.ToUInt64(asInt());
        }

        public override double asDouble()
        {
            return asInt();
        }

        public override void set(sbyte val)
        {
            set(Convert.ToInt32(val));
        }

        public override void set(byte val)
        {
            set(Convert.ToInt32(val));
        }

        public override void set(Int16 val)
        {
            set(Convert.ToInt32(val));
        }

        public override void set(UInt16 val)
        {
            set(Convert.ToInt32(val));
        }

        public override unsafe void set(Int32 val)
        {
            setupPosition(); // seek to data position
            *(Int32*)_parent.Data.PositionPointer = val;
        }

        public override void set(UInt32 val)
        {
            set(Convert.ToInt32(val));
        }

        public override void set(Int64 val)
        {
            set(Convert.ToInt32(val));
        }

        public override void set(UInt64 val)
        {
            set(Convert.ToInt32(val));
        }

        /// <summary>
        /// The double is rounded to nearest with ties to even, then range-checked for Int32.
        /// </summary>
        public override void set(double val)
        {
            set(Convert.ToInt32(val));
        }
    }

    /// <summary>
    /// Four-byte unsigned integer; asUInt and set(UInt32) are the memory accessors.
    /// </summary>
    public class ValueU4 : Value
    {
        public ValueU4(Message parent, FieldDesc fielddesc) : base(parent,fielddesc) {}

        public override sbyte asSByte()
        {
            return Convert.ToSByte(asUInt());
        }

        public override byte asByte()
        {
            return Convert.ToByte(asUInt());
        }

        public override Int16 asShort()
        {
            return Convert.ToInt16(asUInt());
        }

        public override UInt16 asUShort()
        {
            return Convert.ToUInt16(asUInt());
        }

        /// <summary>
        /// Stored values above 2147483647 throw OverflowException here.
        /// </summary>
        public override Int32 asInt()
        {
            return Convert.ToInt32(asUInt());
        }

        public override unsafe UInt32 asUInt()
        {
            setupPosition();
            return *(UInt32*)_parent.Data.PositionPointer;
        }

        public override Int64 asLong()
        {
            return Convert.ToInt64(asUInt());
        }

        public override UInt64 asULong()
        {
            return Convert.ToUInt64(asUInt());
        }

        public override double asDouble()
        {
            return asUInt();
        }

        public override void set(sbyte val)
        {
            set(Convert.ToUInt32(val));
        }

        public override void set(byte val)
        {
            set(Convert.ToUInt32(val));
        }

        public override void set(Int16 val)
        {
            set(Convert.ToUInt32(val));
        }

        public override void set(UInt16 val)
        {
            set(Convert.ToUInt32(val));
        }

        public override void set(Int32 val)
        {
            set(Convert.ToUInt32(val));
        }

        /// <summary>
        /// Writes through an Int32 pointer; in the default unchecked context the cast keeps all 32
        /// bits, so 4294967295 is stored as the bytes of -1 and asUInt reads it back as 4294967295.
        /// </summary>
        public override unsafe void set(UInt32 val)
        {
            setupPosition(); // seek to data position
            *(Int32*)_parent.Data.PositionPointer = (Int32)val;
        }

        public override void set(Int64 val)
        {
            set(Convert.ToUInt32(val));
        }

        public override void set(UInt64 val)
        {
            set(Convert.ToUInt32(val));
        }

        public override void set(double val)
        {
            set(Convert.ToUInt32(val));
        }
    }

    /// <summary>
    /// Eight-byte signed integer via an Int64 pointer; asLong and set(Int64) touch memory.
    /// </summary>
    public class ValueI8 : Value
    {
        public ValueI8(Message parent, FieldDesc fielddesc) : base(parent,fielddesc) {}

        public override sbyte asSByte()
        {
            return Convert.ToSByte(asLong());
        }

        public override byte asByte()
        {
            return Convert.ToByte(asLong());
        }

        public override Int16 asShort()
        {
            return Convert.ToInt16(asLong());
        }

        public override UInt16 asUShort()
        {
            return Convert.ToUInt16(asLong());
        }

        public override Int32 asInt()
        {
            return Convert.ToInt32(asLong());
        }

        public override UInt32 asUInt()
        {
            return Convert.ToUInt32(asLong());
        }

        public override unsafe Int64 asLong()
        {
            setupPosition();
            return *(Int64*)_parent.Data.PositionPointer;
        }

        public override UInt64 asULong()
        {
            return Convert.ToUInt64(asLong());
        }

        /// <summary>
        /// Implicit conversion; magnitudes above 2^53 can lose low-order digits as a double.
        /// </summary>
        public override double asDouble()
        {
            return asLong();
        }

        public override void set(sbyte val)
        {
            set(Convert.ToInt64(val));
        }

        public override void set(byte val)
        {
            set(Convert.ToInt64(val));
        }

        public override void set(Int16 val)
        {
            set(Convert.ToInt64(val));
        }

        public override void set(UInt16 val)
        {
            set(Convert.ToInt64(val));
        }

        public override void set(Int32 val)
        {
            set(Convert.ToInt64(val));
        }

        public override void set(UInt32 val)
        {
            set(Convert.ToInt64(val));
        }

        public override unsafe void set(Int64 val)
        {
            setupPosition(); // seek to data position
            *(Int64*)_parent.Data.PositionPointer = val;
        }

        /// <summary>
        /// Values above long.MaxValue throw OverflowException.
        /// </summary>
        public override void set(UInt64 val)
        {
            set(Convert.ToInt64(val));
        }

        public override void set(double val)
        {
            set(Convert.ToInt64(val));
        }
    }

    /// <summary>
    /// Eight-byte unsigned integer; asULong and set(UInt64) touch memory.
    /// </summary>
    public class ValueU8 : Value
    {
        public ValueU8(Message parent, FieldDesc fielddesc) : base(parent, fielddesc) { }

        public override sbyte asSByte()
        {
            return Convert.ToSByte(asULong());
        }

        public override byte asByte()
        {
            return Convert.ToByte(asULong());
        }

        public override Int16 asShort()
        {
            return Convert.ToInt16(asULong());
        }

        public override UInt16 asUShort()
        {
            return Convert.ToUInt16(asULong());
        }

        public override Int32 asInt()
        {
            return Convert.ToInt32(asULong());
        }

        public override UInt32 asUInt()
        {
            return Convert.ToUInt32(asULong());
        }

        /// <summary>
        /// Stored values above long.MaxValue throw OverflowException.
        /// </summary>
        public override Int64 asLong()
        {
            return Convert.ToInt64(asULong());
        }

        public override unsafe UInt64 asULong()
        {
            setupPosition();
            return *(UInt64*)_parent.Data.PositionPointer;
        }

        public override double asDouble()
        {
            return asULong();
        }

        public override void set(sbyte val)
        {
            set(Convert.ToUInt64(val));
        }

        public override void set(byte val)
        {
            set(Convert.ToUInt64(val));
        }

        public override void set(Int16 val)
        {
            set(Convert.ToUInt64(val));
        }

        public override void set(UInt16 val)
        {
            set(Convert.ToUInt64(val));
        }

        public override void set(Int32 val)
        {
            set(Convert.ToUInt64(val));
        }

        public override void set(UInt32 val)
        {
            set(Convert.ToUInt64(val));
        }

        /// <summary>
        /// Negative longs throw OverflowException in Convert.ToUInt64.
        /// </summary>
        public override void set(Int64 val)
        {
            set(Convert.ToUInt64(val));
        }

        /// <summary>
        /// Same bit-preserving cast as in ValueU4: ulong.MaxValue is written as the bytes of -1 and
        /// asULong restores it.
        /// </summary>
        public override unsafe void set(UInt64 val)
        {
            setupPosition(); // seek to data position
            *(Int64*)_parent.Data.PositionPointer = (Int64)val;
        }

        public override void set(double val)
        {
            set(Convert.ToUInt64(val));
        }
    }

    /// <summary>
    /// Accessor for d and s fields, whose decimal encoding is handled by P2TypeParser and
    /// P2TypeComposer. Each member seeks first, then passes Reader, or Writer plus the type
    /// descriptor when writing.
    /// </summary>
    public class ValueBCD : Value
    {
        public ValueBCD(Message parent, FieldDesc fielddesc) : base(parent,fielddesc) {}

        /// <summary>
        /// Returns the unscaled digits as stored, which asDouble below divides by the scale: a
        /// field holding 123.45 at scale 2 yields 12345.
        /// </summary>
        public override Int64 asLong()
        {
            setupPosition();
            return P2TypeParser.ParseBCDAsLong(_parent.Reader, _parent.Data);
        }

        public override UInt64 asULong()
        {
            return Convert.ToUInt64(asLong());
        }

        /// <summary>
        /// Reads the scale, then the unscaled integer, and divides: scale 2 with digits 12345 gives
        /// 123.45. Both parses follow the single seek.
        /// </summary>
        public override double asDouble()
        {
            setupPosition();
            byte scale = P2TypeParser.ParseBCDAsScale(_parent.Reader, _parent.Data);
            return (double)P2TypeParser.ParseBCDAsLong(_parent.Reader, _parent.Data) / Math.Pow(10, scale);
        }

        /// <summary>
        /// Decimal form produced by the parser itself, instead of asDouble's division by a power of
        /// ten.
        /// </summary>
        public override decimal asDecimal()
        {
            setupPosition();
            return P2TypeParser.ParseBCDAsDecimal(_parent.Reader, _parent.Data);
        }

        /// <summary>
        /// Integer overloads pass scale 0, meaning val has no fractional digits; the descriptor
        /// goes along so the composer knows the field's format.
        /// </summary>
        public override void set(sbyte val)
        {
            setupPosition();
            P2TypeComposer.ComposeLongAsBCD(_parent.Writer, _fielddesc.TypeDecriptor, val, 0);
        }

        public override void set(byte val)
        {
            setupPosition();
            P2TypeComposer.ComposeLongAsBCD(_parent.Writer, _fielddesc.TypeDecriptor, val, 0);
        }

        public override void set(Int16 val)
        {
            setupPosition();
            P2TypeComposer.ComposeLongAsBCD(_parent.Writer, _fielddesc.TypeDecriptor, val, 0);
        }

        public override void set(UInt16 val)
        {
            setupPosition();
            P2TypeComposer.ComposeLongAsBCD(_parent.Writer, _fielddesc.TypeDecriptor, val, 0);
        }

        public override void set(Int32 val)
        {
            setupPosition();
            P2TypeComposer.ComposeLongAsBCD(_parent.Writer, _fielddesc.TypeDecriptor, val, 0);
        }

        public override void set(UInt32 val)
        {
            setupPosition();
            P2TypeComposer.ComposeLongAsBCD(_parent.Writer, _fielddesc.TypeDecriptor, val, 0);
        }

        public override void set(Int64 val)
        {
            setupPosition();
            P2TypeComposer.ComposeLongAsBCD(_parent.Writer, _fielddesc.TypeDecriptor, val, 0);
        }

        /// <summary>
        /// Convert.ToInt64 throws OverflowException above long.MaxValue before anything is written.
        /// </summary>
        public override void set(UInt64 val)
        {
            setupPosition();
            P2TypeComposer.ComposeLongAsBCD(_parent.Writer, _fielddesc.TypeDecriptor, Convert.ToInt64(val), 0);
        }

        public override void set(Decimal val)
        {
            setupPosition();
            P2TypeComposer.ComposeDecimalAsBCD(_parent.Writer, _fielddesc.TypeDecriptor, val);
        }

        /// <summary>
        /// val is the unscaled integer: set(12345, 2) represents 123.45.
        /// </summary>
        public override void set(Int64 val, byte scale)
        {
            setupPosition();
            P2TypeComposer.ComposeLongAsBCD(_parent.Writer, _fielddesc.TypeDecriptor, val, scale);
        }
        /// <summary>
        /// Scales by the field's own Scale and the cast truncates toward zero: 1.239 with Scale 2
        /// becomes 123.9, then 123, written at scale 2 as 1.23.
        /// </summary>
        public override void set(double val)
        {
            setupPosition();
            Int64 unscaled = (Int64)(val * Math.Pow(10, _fielddesc.TypeDecriptor.Scale));
            P2TypeComposer.ComposeLongAsBCD(_parent.Writer, _fielddesc.TypeDecriptor, unscaled, (byte)_fielddesc.TypeDecriptor.Scale);
        }
    }

    /// <summary>
    /// Text field; the descriptor's Precision is passed to both the parser and the composer
    /// alongside Reader or Writer.
    /// </summary>
    public class ValueCXX : Value
    {
        public ValueCXX(Message parent, FieldDesc fielddesc) : base(parent,fielddesc) {}

        public override string asString()
        {
            setupPosition();
            return P2TypeParser.ParseCXX(_parent.Reader, _fielddesc.TypeDecriptor.Precision);
       
        }
   

        /// <summary>
        /// Returns the field's contents through the parser as bytes rather than decoded to a
        /// string.
        /// </summary>
        public override byte[] asBytes()
        {
            setupPosition();
            return P2TypeParser.ParseCXXAsBytes(_parent.Reader, _fielddesc.TypeDecriptor.Precision);
        }

        /// <summary>
        /// Both set overloads write through Writer after the seek; the string and byte[] forms go
        /// to separate ComposeCXX overloads.
        /// </summary>
        public override void set(string val)
        {
            setupPosition();
            P2TypeComposer.ComposeCXX(_parent.Writer, val, _fielddesc.TypeDecriptor.Precision);
        }

        public override void set(byte[] val)
        {
            setupPosition();
            P2TypeComposer.ComposeCXX(_parent.Writer, val, _fielddesc.TypeDecriptor.Precision);
        }
    }

    /// <summary>
    /// Time field with DateTime and Int64 views, each backed by a parser and a composer; no other
    /// conversion is overridden, so asDouble or set(int) throw BadCast.
    /// </summary>
    public class ValueT : Value
    {
        public ValueT(Message parent, FieldDesc fielddesc) : base(parent,fielddesc) {}

        public override DateTime asDateTime()
        {
            setupPosition();
            return P2TypeParser.ParseTimeAsDate(_parent.Reader);
        }

        /// <summary>
        /// Integer form of the stored time from ParseTimeAsLong; set(Int64) below is its
        /// counterpart.
        /// </summary>
        public override Int64 asLong()
        {
            setupPosition();
            return P2TypeParser.ParseTimeAsLong(_parent.Reader);
        }

        public override void set(DateTime val)
        {
            setupPosition();
            P2TypeComposer.ComposeDateAsTime(_parent.Writer, val);
        }

        public override void set(Int64 val)
        {
            setupPosition();
            P2TypeComposer.ComposeLongAsTime(_parent.Writer, val);
        }
    }

    /// <summary>
    /// Single-character field stored in one byte; readable as sbyte or byte, writable from either
    /// or from a one-character string.
    /// </summary>
    public class ValueA : Value
    {
        public ValueA(Message parent, FieldDesc fielddesc) : base(parent,fielddesc) {}

        public override unsafe sbyte asSByte()
        {
            setupPosition();
            return *(sbyte*)_parent.Data.PositionPointer;
        }

        public override unsafe byte asByte()
        {
            setupPosition();
            return *_parent.Data.PositionPointer;
        }

        public override unsafe void set(sbyte val)
        {
            setupPosition();
            *(sbyte*)_parent.Data.PositionPointer = val;
        }

        public override unsafe void set(byte val)
        {
            setupPosition();
            *_parent.Data.PositionPointer = val;
        }

        /// <summary>
        /// Accepts exactly one character with code 0..127 and stores its code as sbyte: "Z" writes
        /// 90.
        /// </summary>
        public override void set(string val)
        {
            // Empty and multi-character strings are rejected.
            if (val.Length != 1)
            {
                throw new CGateException((uint)ErrorCode.BadCast, "String \"" + val + "\" may not be interpreted as 'a' value" );
            }

            char ch = val[0];
            // char is unsigned, so only codes above 127 need rejecting; those would not fit the
            // sbyte cast.
            if (ch > 127)
            {
                throw new CGateException((uint)ErrorCode.BadCast, "Character \"" + val + "\" may not be interpreted as 'a' value");
            }

            set((sbyte)ch);
        }
    }

    /// <summary>
    /// Eight-byte double field; asDouble and set(double) read and write memory, and every other
    /// overload converts through them.
    /// </summary>
    public class ValueF : Value
    {
        public ValueF(Message parent, FieldDesc fielddesc) : base(parent,fielddesc) {}

        /// <summary>
        /// Convert.ToSByte rounds to nearest with ties to even, then range-checks: 2.5 gives 2,
        /// 200.0 throws OverflowException.
        /// </summary>
        public override sbyte asSByte()
        {
            return Convert.ToSByte(asDouble());
        }

        public override byte asByte()
        {
            return Convert.ToByte(asDouble());
        }

        public override Int16 asShort()
        {
            return Convert.ToInt16(asDouble());
        }

        public override UInt16 asUShort()
        {
            return Convert.ToUInt16(asDouble());
        }

        public override Int32 asInt()
        {
            return Convert.ToInt32(asDouble());
        }

        public override UInt32 asUInt()
        {
            return Convert.ToUInt32(asDouble());
        }

        public override Int64 asLong()
        {
            return Convert.ToInt64(asDouble());
        }

        public override unsafe double asDouble()
        {
            setupPosition();
            return *(double*)_parent.Data.PositionPointer;
        }

        public override UInt64 asULong()
        {
            return Convert.ToUInt64(asDouble());
        }

        /// <summary>
        /// Widening casts to double; 64-bit inputs beyond 2^53 may be rounded.
        /// </summary>
        public override void set(sbyte val)
        {
            set((double)val);
        }

        public override void set(byte val)
        {
            set((double)val);
        }

        public override void set(Int16 val)
        {
            set((double)val);
        }

        public override void set(UInt16 val)
        {
            set((double)val);
        }

        public override void set(Int32 val)
        {
            set((double)val);
        }

        public override void set(UInt32 val)
        {
            set((double)val);
        }

        public override void set(Int64 val)
        {
            set((double)val);
        }

        public override void set(UInt64 val)
        {
            set((double)val);
        }

        public override unsafe void set(double val)
        {
            setupPosition(); // seek to data position
            *(double*)_parent.Data.PositionPointer = val;
        }
    }

    /// <summary>
    /// Raw binary field of fixed Size bytes, copied as a whole in either direction.
    /// </summary>
    public class ValueB : Value
    {
        public ValueB(Message parent, FieldDesc fielddesc) : base(parent,fielddesc) {}

        public override unsafe byte[] asBytes()
        {
            setupPosition();

            // Size from the descriptor sets the copy length; reading returns a new array of
            // exactly that many bytes.
            Int32 len = (Int32) _fielddesc.Size;

            byte[] bytes = new byte[len];

            // Copy Raw bytes from message
            Marshal.Copy((IntPtr)_parent.Data.PositionPointer, bytes, 0, len);
            return bytes;
        }

        public override unsafe void set(byte[] val)
        {
            setupPosition();

            // The array must match Size exactly: a 16-byte field rejects 15 or 17 bytes with
            // BadCast, and nothing is copied in that case.
            if (val.Length != (Int32) _fielddesc.Size)
            {
                throw new CGateException((uint)ErrorCode.BadCast, "Size of field \"" + _fielddesc.Name + "\" does not match the size of the byte array");
            }

            // Copy Raw bytes in message
            Marshal.Copy(val, 0, (IntPtr)_parent.Data.PositionPointer, val.Length);
       }
    }
}
