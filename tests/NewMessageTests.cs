/*
 * Checks that NewMessage finds a message by name, id or scheme index, fills it with the scheme
 * defaults, and refuses unknown keys or arguments of the wrong kind for the key type.
 */
using System;
using ru.torreren.cgate;
using ru.torreren.cgate.message;
using Xunit;

public class NewMessageTests
{
    [Fact]
    public void NewMessageByNameIdOrIndexHoldsItsDefaults()
    {
        using (Publisher pub = TestScheme.OpenPublisher())
        using (DataMessage byName = (DataMessage)pub.NewMessage(MessageKeyType.KeyName, "Plain"))
        using (DataMessage byId = (DataMessage)pub.NewMessage(MessageKeyType.KeyId, 20))
        using (DataMessage byIndex = (DataMessage)pub.NewMessage(MessageKeyType.KeyIndex, 3))
        {
            // Plain has id 10, sits at index 0 and takes 24 bytes.
            Assert.Equal((MessageType.MsgData, "Plain", 10u, 0L, 24ul), (byName.Type, byName.MsgName, byName.MsgId, byName.MsgIndex, byName.Size));
            Assert.Equal(24, byName.Data.Length);
            Assert.Null(byName.Adress);
            Assert.Equal(0u, byName.UserId);
            Assert.Equal("ABC", byName["code"].asString());
            Assert.Equal(5, byName.Fields[1].asInt());
            Assert.Equal(-12.5m, byName["price"].asDecimal());
            // An unknown field name gives null rather than an exception.
            Assert.Null(byName["none"]);

            // Id 20 resolves to AllTypes at index 1, and index 3 to Long with id 30.
            Assert.Equal(("AllTypes", 1L), (byId.MsgName, byId.MsgIndex));
            Assert.Equal(("Long", 30u), (byIndex.MsgName, byIndex.MsgId));
        }
    }

    [Fact]
    public void BadOrUnknownKeysAreRefused()
    {
        using (Publisher pub = TestScheme.OpenPublisher())
        {
            Assert.Equal(ErrorCode.InvalidArgument, Assert.Throws<CGateException>(() => pub.NewMessage(MessageKeyType.KeyName, "Nothing")).ErrCode);
            Assert.Equal(ErrorCode.InvalidArgument, Assert.Throws<CGateException>(() => pub.NewMessage(MessageKeyType.KeyId, 99)).ErrCode);
            // A key value whose type does not match the key kind, or an undefined key kind, throws
            // ArgumentException before any lookup.
            Assert.Throws<ArgumentException>(() => pub.NewMessage(MessageKeyType.KeyName, 10));
            Assert.Throws<ArgumentException>(() => pub.NewMessage((MessageKeyType)7, 10));
            // An id given as text that is not a number fails with FormatException.
            Assert.Throws<FormatException>(() => pub.NewMessage(MessageKeyType.KeyId, "Plain"));
        }
    }
}
