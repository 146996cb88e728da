/*
 * Builds the scheme URL from the test output folder and gives each test either an open publisher,
 * which the caller must dispose, or a fresh message that is disposed together with its publisher
 * once the test body returns.
 */
using System;
using System.IO;
using ru.torreren.cgate;
using ru.torreren.cgate.message;

/// <summary>
/// The tests' scheme file (data/test.ini) and a publisher opened over it.
/// </summary>
static class TestScheme
{
    /// <summary>
    /// The part after the last bar picks a scheme inside the file; another name there is refused.
    /// </summary>
    public static readonly String Url = "|FILE|" + Path.Combine(AppContext.BaseDirectory, "data", "test.ini") + "|test";

    public static Publisher OpenPublisher()
    {
        Publisher pub = new Publisher(new Connection("p2tcp://localhost:4001;app_name=tests"), "p2mq://SRV;scheme=" + Url);
        pub.Open();
        return pub;
    }

    /// <summary>
    /// Any exception from the test body still disposes the message and then the publisher.
    /// </summary>
    public static void WithMessage(String name, Action<DataMessage> test)
    {
        using (Publisher pub = OpenPublisher())
        using (DataMessage msg = (DataMessage)pub.NewMessage(MessageKeyType.KeyName, name))
        {
            test(msg);
        }
    }
}
