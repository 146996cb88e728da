using System;
using System.IO;

namespace ru.torreren.cgate
{
    /// <summary>
    /// Reads the P2 field layouts (cN text, dP.S and sP.S packed decimals, t times) at the current
    /// position of a message's data.
    /// </summary>
    internal static class P2TypeParser
    {
        internal static readonly DateTime Epoch = new DateTime(1970, 1, 1);

        /// <summary>
        /// Text of a cN field: N+1 bytes in code page 1251, ended by a zero byte.
        /// </summary>
        public static String ParseCXX(BinaryReader reader, Int32 length)
        {
            return CGate.Encoding1251.GetString(ParseCXXAsBytes(reader, length));
        }

        /// <summary>
        /// Bytes of a cN field before its zero byte, at most N.
        /// </summary>
        public static byte[] ParseCXXAsBytes(BinaryReader reader, Int32 length)
        {
            byte[] bytes = reader.ReadBytes(length + 1);
            Int32 end = Array.IndexOf(bytes, (byte)0);
            Array.Resize(ref bytes, end < 0 ? length : end);
            return bytes;
        }

        /// <summary>
        /// Scale of a packed decimal: its first byte. The stream is put back where it was, so the
        /// value can be read from the same start.
        /// </summary>
        public static byte ParseBCDAsScale(BinaryReader reader, Stream data)
        {
            long start = data.Position;
            byte scale = reader.ReadByte();
            data.Position = start;
            return scale;
        }

        /// <summary>
        /// Unscaled value of a packed decimal: a stored 123.45 with scale 2 gives 12345.
        /// </summary>
        public static Int64 ParseBCDAsLong(BinaryReader reader, Stream data)
        {
            return Decimal.ToInt64(ParseBCDDigits(reader));
        }

        /// <summary>
        /// Value of a packed decimal with its scale.
        /// </summary>
        public static Decimal ParseBCDAsDecimal(BinaryReader reader, Stream data)
        {
            byte scale = ParseBCDAsScale(reader, data);
            return ParseBCDDigits(reader) * new Decimal(1, 0, 0, false, scale);
        }

        /// <summary>
        /// Reads scale, precision and the packed digits, high nibble first, with the sign in the
        /// last nibble (0xD for minus); the digit count comes from the precision byte.
        /// </summary>
        private static Decimal ParseBCDDigits(BinaryReader reader)
        {
            reader.ReadByte();
            byte[] packed = reader.ReadBytes((reader.ReadByte() + 2) / 2);
            Decimal value = 0;
            for(Int32 i = 0; i < packed.Length * 2 - 1; i++)
            {
                value = value * 10 + (i % 2 == 0 ? packed[i / 2] >> 4 : packed[i / 2] & 0x0F);
            }
            return (packed[packed.Length - 1] & 0x0F) == 0x0D ? -value : value;
        }

        /// <summary>
        /// Time of a t field: year (2 bytes), month, day, hour, minute, second, a zero byte and
        /// milliseconds (2 bytes). All zero reads as DateTime.MinValue.
        /// </summary>
        public static DateTime ParseTimeAsDate(BinaryReader reader)
        {
            byte[] t = reader.ReadBytes(10);
            if(Array.TrueForAll(t, b => b == 0)) return DateTime.MinValue;
            return new DateTime(BitConverter.ToUInt16(t, 0), t[2], t[3], t[4], t[5], t[6], BitConverter.ToUInt16(t, 8));
        }

        /// <summary>
        /// Time of a t field as milliseconds since 1970-01-01 00:00:00, with no time zone
        /// conversion.
        /// </summary>
        public static Int64 ParseTimeAsLong(BinaryReader reader)
        {
            return (Int64)(ParseTimeAsDate(reader) - Epoch).TotalMilliseconds;
        }
    }
}
