namespace ru.torreren.cgate.message
{
    /// <summary>
    /// Message types enumeration.
    /// </summary>
    /// <remarks>
    /// Each event listener may be subscribed for events of given type and protocol type. 
    /// Some message types have meaning only for one of connection protocols, in this case  comment is marked with 'For protocol' phrase. 
    /// </remarks>
    public enum MessageType : uint
    {
        /// <summary>
        /// Sent from CGate to handler of given Listener object after opening connection and session and to the handler of given Connection object after opening connection.
        /// Also sent from CGate to the handler of  given Listener object after reestablishing connection with CGate Data Server.
        /// </summary>
        /// <remarks>
        /// System message corresponding to session state. Can't be handled. Notification only.
        /// This message does not contain external data.
        /// </remarks>
        MsgOpen = 0x0100,

        /// <summary>
        /// Sent from CGate to handler of given Listener object before closing connection and session and to the handler of given Connection object before closing connection.
        /// Also sent from CGate to the handler of  given Listener object before breaking connection with CGate Data Server.
        /// </summary>
        /// <remarks>
        /// System message corresponding to session state. Can't be handled. Notification only.
        /// This message does not contain external data.
        /// </remarks>
        MsgClose = 0x0101,

        /// <summary>
        /// Current time message.
        /// For protocol P2Mq.
        /// </summary>
        MsgTime = 0x0102,

        /// <summary>
        /// Data message.
        /// For protocol P2Mq.
        /// </summary>
        MsgData = 0x0110,

        /// <summary>
        /// Stream data message.
        /// For protocol P2Mq.
        /// </summary>
        MsgStreamData = 0x0120,

        /// <summary>
        /// Transaction begin message.
        /// For protocol P2Mq.
        /// </summary>
        MsgTnBegin = 0x0200,

        /// <summary>
        /// Transaction commit message.
        /// For protocol P2Mq.
        /// </summary>
        MsgTnCommit = 0x0210,

        /// <summary>
        /// Warning message about expiration of P2MQ contract's timeout.
        /// For protocol P2Mq.
        /// Shows that publisher not received any info from replication server.
        /// Publisher should republish it's public data on reception of this message. 
        /// </summary>
        MsgP2MQTimeout = 0x1001,

        /// <summary>
        ///  Notification message about P2Replication life number change.
        ///  For protocol P2Repl.
        /// </summary>
        MsgP2ReplLifeNum = 0x1110,

        /// <summary>
        /// Notification message about P2Replication clear deleted message.
        /// For protocol P2Repl.
        /// </summary>
        MsgP2ReplClearDeleted = 0x1111,

        /// <summary>
        /// Notification message about P2Replication online/offline state.
        /// For protocol P2Repl.
        /// </summary>
        MsgP2ReplOnline = 0x1112,

        /// <summary>
        /// Notification message about P2Replication state.
        /// For protocol P2Repl.
        /// </summary>
        MsgP2ReplReplState = 0x1115,

        /// <summary>
        /// Message type undefined.
        /// </summary>
        MsgUnknown = 0xffffffff
    }
}
