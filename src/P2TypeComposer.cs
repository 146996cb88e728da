using System;
using System.Globalization;
using System.IO;

namespace ru.torreren.cgate
{
    /// <summary>
    /// Writes the P2 field layouts (cN text, dP.S and sP.S packed decimals, t times) at the current
    /// position of a message's data; P2TypeParser reads them back.
    /// </summary>
    internal static class P2TypeComposer
    {
        /// <summary>
        /// Writes text as a cN field in code page 1251.
        /// </summary>
        /// <exception cref="CGateException">More than N bytes of text</exception>
        public static void ComposeCXX(BinaryWriter writer, String val, Int32 length)
        {
            ComposeCXX(writer, CGate.Encoding1251.GetBytes(val), length);
        }

        /// <summary>
        /// Writes bytes as a cN field, the rest of its N+1 bytes zero.
        /// </summary>
        /// <exception cref="CGateException">More than N bytes</exception>
        public static void ComposeCXX(BinaryWriter writer, byte[] val, Int32 length)
        {
            if(val.Length > length)
                throw new CGateException((UInt32)ErrorCode.BadCast, String.Format("{0} bytes do not fit in c{1}", val.Length, length));

            writer.Write(val);
            writer.Write(new byte[length + 1 - val.Length]);
        }

        /// <summary>
        /// Writes the unscaled val with the given scale as a packed decimal: set(12345, 2) is
        /// 123.45.
        /// </summary>
        public static void ComposeLongAsBCD(BinaryWriter writer, FieldDescType type, Int64 val, byte scale)
        {
            ComposeDecimalAsBCD(writer, type, val * new Decimal(1, 0, 0, false, scale));
        }

        /// <summary>
        /// Writes val as a packed decimal of the field's own scale and precision, truncated toward
        /// zero to that scale.
        /// </summary>
        /// <exception cref="CGateException">More digits than the precision</exception>
        public static void ComposeDecimalAsBCD(BinaryWriter writer, FieldDescType type, Decimal val)
        {
            Decimal unscaled = Decimal.Truncate(val / new Decimal(1, 0, 0, false, (byte)type.Scale));
            String digits = Math.Abs(unscaled).ToString(CultureInfo.InvariantCulture);
            if(digits.Length > type.Precision)
                throw new CGateException((UInt32)ErrorCode.BadCast, String.Format("{0} does not fit in {1} digits", val, type.Precision));

            // Two nibbles a byte, high first: the digits zero-padded on the left, then the sign.
            Int32 size = (type.Precision + 2) / 2;
            digits = digits.PadLeft(size * 2 - 1, '0');
            writer.Write((byte)type.Scale);
            writer.Write((byte)type.Precision);
            for(Int32 i = 0; i < size; i++)
            {
                Int32 low = i == size - 1 ? (unscaled < 0 ? 0x0D : 0x0C) : digits[i * 2 + 1] - '0';
                writer.Write((byte)(((digits[i * 2] - '0') << 4) | low));
            }
        }

        /// <summary>
        /// Writes a time as a t field, to the millisecond.
        /// </summary>
        public static void ComposeDateAsTime(BinaryWriter writer, DateTime val)
        {
            writer.Write((UInt16)val.Year);
            writer.Write((byte)val.Month);
            writer.Write((byte)val.Day);
            writer.Write((byte)val.Hour);
            writer.Write((byte)val.Minute);
            writer.Write((byte)val.Second);
            writer.Write((byte)0);
            writer.Write((UInt16)val.Millisecond);
        }

        /// <summary>
        /// Writes milliseconds since 1970-01-01 00:00:00 as a t field, with no time zone conversion.
        /// </summary>
        public static void ComposeLongAsTime(BinaryWriter writer, Int64 val)
        {
            ComposeDateAsTime(writer, P2TypeParser.Epoch.AddMilliseconds(val));
        }
    }
}
