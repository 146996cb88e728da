/*
 * Checks message dumps, disposal and post rules on messages from a publisher, and a
 * TestDataMessage built straight from a scheme description with no publisher; the last test also
 * checks that field values survive garbage collections that may move the message's buffer.
 */
using System;
using ru.torreren.cgate;
using ru.torreren.cgate.message;
using Xunit;

public class MessageTests
{
    [Fact]
    public void ToStringDumpsTheWholeMessage()
    {
        // The dump gives the message name, id and user id, then every field as name=value in
        // layout order.
        TestScheme.WithMessage("Plain", msg => Assert.Equal("Plain id=10 user_id=0 code=ABC qty=5 price=-12.500", msg.ToString()));
    }

    [Fact]
    public void ToStringLongerThanItsFirstBufferIsWhole()
    {
        TestScheme.WithMessage("Long", msg =>
        {
            // 600 bytes dump as 1200 hex digits; the last byte 0xAB after a zero byte ends the
            // text with 00ab.
            byte[] blob = new byte[600];
            blob[599] = 0xAB;
            msg["blob"].set(blob);
            String dump = msg.ToString();
            Assert.Equal("Long id=30 user_id=0 blob=".Length + 1200, dump.Length);
            Assert.EndsWith("00ab", dump);
            Assert.EndsWith("00ab", msg["blob"].asString());
            Assert.Equal(1200, msg["blob"].asString().Length);
        });
    }

    [Fact]
    public void PostWhileActiveThenDisposeFreesTheMessage()
    {
        using (Publisher pub = TestScheme.OpenPublisher())
        {
            DataMessage msg = (DataMessage)pub.NewMessage(MessageKeyType.KeyName, "Plain");
            msg.UserId = 77;
            Assert.Equal(77u, msg.UserId);
            Assert.StartsWith("Plain id=10 user_id=77 ", msg.ToString());
            pub.Post(msg, PublishFlag.NeedReply);

            // After Close the publisher refuses to post, even a message it made itself.
            pub.Close();
            Assert.Equal(ErrorCode.IncorrectState, Assert.Throws<CGateException>(() => pub.Post(msg, PublishFlag.NeedReply)).ErrCode);

            msg.Dispose();
            // A second Dispose has no effect, but any later use of the message fails with
            // Internal.
            msg.Dispose();
            Assert.Equal(ErrorCode.Internal, Assert.Throws<CGateException>(() => msg.ToString()).ErrCode);
        }
    }

    [Fact]
    public void TestDataMessageHoldsAZeroedMessageOfItsDescription()
    {
        using (SchemeDesc scheme = SchemeDesc.SchemeFromUrl(TestScheme.Url))
        {
            // Garbage allocated first lets the collections below move the message's buffer, and
            // the arrays allocated between them take over the memory that it leaves.
            object[] garbage = new object[1000];
            for(int i = 0; i < garbage.Length; i++) garbage[i] = new byte[100];
            TestDataMessage msg = new TestDataMessage(scheme.Message["AllTypes"]);
            garbage = null;
            // The buffer is the full 80-byte AllTypes layout, all zero.
            Assert.Equal(80, msg.Data.Length);
            Assert.Equal(0, msg["v_i4"].asInt());

            msg["v_i4"].set(42);
            msg["v_c"].set("abc");
            msg["v_d"].set(1.5m);
            for(int k = 0; k < 5; k++)
            {
                GC.Collect();
                garbage = new object[2000];
                for(int i = 0; i < garbage.Length; i++) garbage[i] = new byte[100];
            }
            // Read by index after the collections, while the other fields are read by name.
            Assert.Equal(42, msg.Fields[2].asInt());
            Assert.Equal("abc", msg["v_c"].asString());
            Assert.Equal(1.5m, msg["v_d"].asDecimal());
            Assert.Equal("42", msg["v_i4"].asString());
        }
    }
}
