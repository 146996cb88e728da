/*
 * Builds one file-based scheme URL, reads the AddOrder description from it in a scope of its own,
 * and then passes the same URL inside the publisher's settings so that the posted message has the
 * layout that was just printed.
 */
using System;
using System.IO;
using ru.torreren.cgate;
using ru.torreren.cgate.message;

// Loads the scheme, opens a publisher, makes one message, prints it and posts it.
String scheme = "|FILE|" + Path.Combine(AppContext.BaseDirectory, "orders.ini") + "|orders";
using (SchemeDesc desc = SchemeDesc.SchemeFromUrl(scheme))
{
    MessageDesc order = desc.Message["AddOrder"];
    Console.WriteLine("AddOrder: id {0}, {1} fields, {2} bytes", order.Id, order.Fields.Length, order.Size);
}

Connection conn = new Connection("p2tcp://localhost:4001;app_name=example");
using (Publisher pub = new Publisher(conn, "p2mq://SRV;name=orders;scheme=" + scheme))
{
    pub.Open();
    // Disposed inside the publisher's scope, so the message is freed before Close runs on the
    // publisher that made it.
    using (DataMessage msg = (DataMessage)pub.NewMessage(MessageKeyType.KeyName, "AddOrder"))
    {
        msg["isin"].set("ABC-12.26");
        msg["amount"].set(3);
        msg["order_id"].set(1001L);
        msg["price"].set(123.45m);
        msg["moment"].set(new DateTime(2026, 12, 14, 10, 30, 0, 250));
        msg["rate"].set(0.25);
        msg.UserId = 7;
        Console.WriteLine(msg.ToString());
        pub.Post(msg, PublishFlag.NeedReply);
    }
    pub.Close();
}
