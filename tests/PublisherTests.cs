/*
 * Checks the publisher's Closed to Active to Closed cycle, the scheme it loads from its settings,
 * and that opening, closing or making messages in the wrong state raises IncorrectState, while bad
 * settings are refused already in the constructor.
 */
using System;
using ru.torreren.cgate;
using ru.torreren.cgate.message;
using Xunit;

public class PublisherTests
{
    [Fact]
    public void PublisherGoesClosedActiveClosedWithItsScheme()
    {
        using (Publisher pub = new Publisher(new Connection("p2tcp://localhost:4001"), "p2mq://SRV;scheme=" + TestScheme.Url))
        {
            Assert.Equal(State.Closed, pub.State);
            // Open accepts extra settings of its own.
            pub.Open("timeout=100");
            Assert.Equal(State.Active, pub.State);
            // The scheme is readable once the publisher is open.
            Assert.Equal("Plain", pub.Scheme.Messages[0].Name);
            pub.Close();
            Assert.Equal(State.Closed, pub.State);
        }
    }

    [Fact]
    public void WrongStatesAndSettingsAreRefused()
    {
        Assert.Equal(ErrorCode.InvalidArgument, Assert.Throws<CGateException>(() => new Connection("")).ErrCode);
        // The constructor checks the settings itself, so this fails before any Open.
        Assert.Equal(ErrorCode.InvalidArgument, Assert.Throws<CGateException>(() => new Publisher(new Connection("p2tcp://localhost:4001"), "scheme=|FILE|none.ini|test")).ErrCode);

        Publisher pub = TestScheme.OpenPublisher();
        // An already active publisher can't be opened again.
        Assert.Equal(ErrorCode.IncorrectState, Assert.Throws<CGateException>(() => pub.Open()).ErrCode);
        pub.Close();
        Assert.Equal(ErrorCode.IncorrectState, Assert.Throws<CGateException>(() => pub.Close()).ErrCode);
        // A closed publisher can't make messages.
        Assert.Equal(ErrorCode.IncorrectState, Assert.Throws<CGateException>(() => pub.NewMessage(MessageKeyType.KeyName, "Plain")).ErrCode);

        // Once disposed, the publisher's state can't be read and it can't be opened.
        pub.Dispose();
        pub.Dispose();
        // After Dispose the state reads as Error.
        Assert.Equal(State.Error, pub.State);
        Assert.Throws<CGateException>(() => pub.Open());
    }

    [Fact]
    public void PublisherWithoutSchemeHasNone()
    {
        using (Publisher pub = new Publisher(new Connection("p2tcp://localhost:4001"), "p2mq://SRV"))
        {
            // Without scheme= in the settings, Scheme is null.
            Assert.Null(pub.Scheme);
        }
    }
}
