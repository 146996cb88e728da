/*
 * Checks how a field type string is parsed: a letter gives the kind, the number after it the
 * precision, and a part after a dot the scale; names that fit no kind raise InvalidArgument.
 */
using ru.torreren.cgate;
using Xunit;

public class FieldDescTypeTests
{
    [Theory]
    [InlineData("c20", FieldDescType.TypeEnum.c, 20, 0)]
    [InlineData("b8", FieldDescType.TypeEnum.b, 8, 0)]
    [InlineData("d16.5", FieldDescType.TypeEnum.d, 16, 5)]
    [InlineData("s5.2", FieldDescType.TypeEnum.s, 5, 2)]
    [InlineData("u8", FieldDescType.TypeEnum.u8, 0, 0)]
    public void NameGivesKindPrecisionAndScale(string name, FieldDescType.TypeEnum kind, int precision, int scale)
    {
        FieldDescType type = new FieldDescType(name);
        Assert.Equal(kind, type.Type);
        Assert.Equal(precision, type.Precision);
        Assert.Equal(scale, type.Scale);
    }

    /// <summary>
    /// u5 is refused while u8 parses, because after u the digits pick the kind and are not taken as
    /// a precision.
    /// </summary>
    [Theory]
    [InlineData("x4")]
    [InlineData("i3")]
    [InlineData("u5")]
    public void WrongNameIsRefused(string name)
    {
        CGateException e = Assert.Throws<CGateException>(() => new FieldDescType(name));
        Assert.Equal(ErrorCode.InvalidArgument, e.ErrCode);
    }
}
