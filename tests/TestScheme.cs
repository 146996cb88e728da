using System;
using System.IO;
using ru.torreren.cgate;

/// <summary>
/// The tests' scheme file (data/test.ini) and a publisher opened over it.
/// </summary>
static class TestScheme
{
    public static readonly String Url = "|FILE|" + Path.Combine(AppContext.BaseDirectory, "data", "test.ini") + "|test";

    public static Publisher OpenPublisher()
    {
        Publisher pub = new Publisher(new Connection("p2tcp://localhost:4001;app_name=tests"), "p2mq://SRV;scheme=" + Url);
        pub.Open();
        return pub;
    }
}
