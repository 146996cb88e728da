/*
 * Writes and reads every field kind of the AllTypes test message through Value, and checks the
 * conversions, overflow checks, text encoding, decimal scaling and time handling that the fields
 * apply; each test gets a fresh message from TestScheme, so its fields start at their scheme
 * defaults.
 */
using System;
using ru.torreren.cgate;
using ru.torreren.cgate.message;
using Xunit;

public class FieldTests
{
    /// <summary>
    /// Has milliseconds so that round trips also check the sub-second part of a time field.
    /// </summary>
    static readonly DateTime Moment = new DateTime(2026, 12, 14, 10, 30, 5, 250);

    [Fact]
    public void EveryFieldTypeWritesAndReadsBackByNameAndIndex()
    {
        TestScheme.WithMessage("AllTypes", msg =>
        {
            msg["v_i1"].set((sbyte)-5);
            msg["v_i2"].set(-300);
            msg["v_i4"].set(-70000L);
            msg["v_i8"].set(Int64.MinValue);
            msg["v_u1"].set(200);
            msg["v_u2"].set(40000);
            msg["v_u4"].set(UInt32.MaxValue);
            msg["v_u8"].set(UInt64.MaxValue);
            msg["v_f"].set(2.5);
            msg["v_a"].set("Z");
            msg["v_c"].set("abc");
            msg["v_b"].set(new byte[] { 1, 2, 3, 4 });
            msg["v_d"].set(-1.25m);
            // Mantissa 12345 with two decimals is 123.45, which is later read back as a double.
            msg["v_s"].set(12345L, 2);
            msg["v_t"].set(Moment);

            // Read after every write, so that no field spills into its neighbour.
            Value[] f = msg.Fields;
            Assert.Equal(-5, f[0].asInt());
            Assert.Equal(-300, f[1].asShort());
            Assert.Equal(-70000, f[2].asInt());
            Assert.Equal(Int64.MinValue, f[3].asLong());
            Assert.Equal(200, f[4].asByte());
            Assert.Equal(40000, f[5].asUShort());
            Assert.Equal(UInt32.MaxValue, f[6].asUInt());
            Assert.Equal(UInt64.MaxValue, f[7].asULong());
            Assert.Equal(2.5, f[8].asDouble());
            Assert.Equal((byte)'Z', f[9].asByte());
            Assert.Equal("abc", f[10].asString());
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, f[11].asBytes());
            Assert.Equal(-1.25m, f[12].asDecimal());
            // Compared to 9 decimal places because the stored value comes back as a double.
            Assert.Equal(123.45, f[13].asDouble(), 9);
            Assert.Equal(Moment, f[14].asDateTime());
        });
    }

    [Fact]
    public void BaseAsStringFormatsThroughTheNativeLibrary()
    {
        TestScheme.WithMessage("AllTypes", msg =>
        {
            msg["v_i4"].set(-70000);
            msg["v_d"].set(-1.25m);
            msg["v_t"].set(Moment);
            Assert.Equal("-70000", msg["v_i4"].asString());
            // The decimal field prints with three decimals, so -1.25 becomes -1.250.
            Assert.Equal("-1.250", msg["v_d"].asString());
            Assert.Equal("2026/12/14 10:30:05.250", msg["v_t"].asString());
        });
    }

    [Fact]
    public void WrongConversionsAreRefused()
    {
        TestScheme.WithMessage("AllTypes", msg =>
        {
            Assert.Equal(ErrorCode.BadCast, Assert.Throws<CGateException>(() => msg["v_i4"].asDateTime()).ErrCode);
            Assert.Equal(ErrorCode.BadCast, Assert.Throws<CGateException>(() => msg["v_t"].set(1.5)).ErrCode);
            Assert.Equal(ErrorCode.BadCast, Assert.Throws<CGateException>(() => msg["v_b"].set(new byte[3])).ErrCode);
            Assert.Equal(ErrorCode.BadCast, Assert.Throws<CGateException>(() => msg["v_a"].set("ab")).ErrCode);
            // A one-character Cyrillic string is refused for the a field, the same as a
            // two-character string.
            Assert.Equal(ErrorCode.BadCast, Assert.Throws<CGateException>(() => msg["v_a"].set("Я")).ErrCode);

            // 200 is beyond the i1 range of -128..127, and -1 can't be an unsigned value.
            Assert.Throws<OverflowException>(() => msg["v_i1"].set(200));
            Assert.Throws<OverflowException>(() => msg["v_u4"].set(-1));
            msg["v_u2"].set(40000);
            // 40000 fits a u2 field but not a signed short, so the read overflows rather than the
            // write.
            Assert.Throws<OverflowException>(() => msg["v_u2"].asShort());
            msg["v_f"].set(Double.NaN);
            // NaN has no integer value, so the conversion overflows.
            Assert.Throws<OverflowException>(() => msg["v_f"].asInt());
        });
    }

    [Fact]
    public void TextIsCodePage1251AndNoLongerThanItsField()
    {
        TestScheme.WithMessage("AllTypes", msg =>
        {
            msg["v_c"].set("Привет");
            Assert.Equal("Привет", msg["v_c"].asString());
            // Code page 1251 stores each of the six letters as one byte.
            Assert.Equal(new byte[] { 0xCF, 0xF0, 0xE8, 0xE2, 0xE5, 0xF2 }, msg["v_c"].asBytes());
            // The dump decodes text the same way and separates fields by spaces.
            Assert.Contains(" v_c=Привет ", msg.ToString());

            // Eleven characters exceed the c10 field, while the ten below fit exactly.
            Assert.Equal(ErrorCode.BadCast, Assert.Throws<CGateException>(() => msg["v_c"].set("Привет, мир")).ErrCode);
            msg["v_c"].set("0123456789");
            Assert.Equal("0123456789", msg["v_c"].asString());
        });
    }

    [Fact]
    public void DecimalsTakeTheFieldScaleTruncatedAndItsPrecision()
    {
        TestScheme.WithMessage("AllTypes", msg =>
        {
            Value d = msg["v_d"];
            // An untouched decimal field reads as zero.
            Assert.Equal(0m, d.asDecimal());

            d.set(123.4567m);
            // 123.4567 is cut, not rounded, to three decimals; asLong gives the raw mantissa
            // 123456.
            Assert.Equal(123.456m, d.asDecimal());
            Assert.Equal(123456L, d.asLong());

            // Mantissa -98765 at two decimals is -987.65, and it prints at the field's own three
            // decimals.
            d.set(-98765L, 2);
            Assert.Equal(-987.65m, d.asDecimal());
            Assert.Equal("-987.650", d.asString());

            d.set(1.23999);
            // A double is also truncated: 1.23999 gives 1.239, not 1.240.
            Assert.Equal(1.239m, d.asDecimal());

            d.set(7);
            Assert.Equal(7.0, d.asDouble());

            // 100000 needs more digits than the field's precision allows.
            Assert.Equal(ErrorCode.BadCast, Assert.Throws<CGateException>(() => d.set(100000m)).ErrCode);
            // At two decimals 1000 would take six digits, while -999.99 takes five and is
            // accepted.
            Assert.Equal(ErrorCode.BadCast, Assert.Throws<CGateException>(() => msg["v_s"].set(1000)).ErrCode);
            msg["v_s"].set(-999.99m);
            Assert.Equal(-999.99m, msg["v_s"].asDecimal());
        });
    }

    [Fact]
    public void TimesReadAsDatesOrMillisecondsSince1970()
    {
        TestScheme.WithMessage("AllTypes", msg =>
        {
            Value t = msg["v_t"];
            // A zero time reads as DateTime.MinValue, not as the 1970 start.
            Assert.Equal(DateTime.MinValue, t.asDateTime());

            t.set(Moment);
            Assert.Equal((Int64)(Moment - new DateTime(1970, 1, 1)).TotalMilliseconds, t.asLong());

            // 86400250 ms is one day of 86400000 ms plus 250 ms after the start of the count.
            t.set(86400250L);
            Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, 250), t.asDateTime());
        });
    }
}
