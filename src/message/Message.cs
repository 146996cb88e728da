using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using ru.torreren.cgate;

namespace ru.torreren.cgate.message
{
    /// <summary>
    /// Common message supertype
    /// </summary>
    public class Message: IDisposable
    {
        internal IntPtr _handle = IntPtr.Zero;
        internal cg_msg_t _msg;
        
        /// <summary>
        /// Data of message
        /// </summary>
        protected internal UnmanagedMemoryStream _memoryStream;
        
        internal BinaryReader _dataReader;
        internal BinaryWriter _dataWriter;

        internal unsafe Message(MessageType type, cg_msg_t msg, IntPtr handle)
        {
            Type = type;
            _msg = msg;
            _handle = handle;

            // No stream is made for empty data or a null pointer; Data is then null, and Reader
            // and Writer wrap a null stream.
            if(_msg.data_size != 0 && _msg.data != IntPtr.Zero)
            {
                // The stream points straight into native memory, so it is valid only while the
                // native message is alive.
                _memoryStream = new UnmanagedMemoryStream((byte*)_msg.data.ToPointer(), (long)_msg.data_size, (long)_msg.data_size, FileAccess.ReadWrite);
            }
        }

        internal Message()
        {
        }

        public virtual void Dispose()
        {
        }


        [DllImport(CGate.CGDLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern UInt32 cg_msg_dump(IntPtr msgHandle, IntPtr schemeHandle, IntPtr buffer, ref UInt64 buffer_size);

        internal IntPtr _schemeHandle = IntPtr.Zero;

        /// <summary>
        /// DLL-Handle of message
        /// </summary>
        /// <value>Handle of message</value>
        internal IntPtr Handle
        {
            get { return _handle; }
        }

        /// <summary>
        /// Type of message
        /// </summary>
        /// <value>Type of message</value>
        public MessageType Type { get; internal set; }
        
        /// <summary>
        /// Get data of message. If data is not exist then null will be returned
        /// </summary>
        /// <value>Data of message</value>
        public UnmanagedMemoryStream Data { get { return _memoryStream;} }


        internal BinaryReader Reader { get {
                if(_dataReader == null)
                {
                    _dataReader = new BinaryReader(_memoryStream);
                }
                return _dataReader;}}

        internal BinaryWriter Writer { get {
        if(_dataWriter == null)
        {
            _dataWriter = new BinaryWriter(_memoryStream);
        }
        return _dataWriter;}}

        /// <summary>
        /// Pointer to data
        /// </summary>
        /// <value>Pointer to data.</value>
        public IntPtr DataPtr
        {
            get { return _msg.data; }
        }

        /// <summary>
        /// Size of data
        /// </summary>
        /// <value>Size of data.</value>
        public UInt64 Size
        {
            get { return _msg.data_size; }
        }
        
        internal IntPtr getSourceMsg()
        {
            return _handle;
        }

        /// <summary>
        /// Native dumps are decoded as code page 1251, taken from CGate, which registers the
        /// CodePages provider before its first use.
        /// </summary>
        private static System.Text.Encoding enc1251 = CGate.Encoding1251;

        /// <summary>
        /// String representation of message
        /// </summary>
        /// <returns>String representation of message.</returns>
        /// <exception cref="CGateException">Failed to compose string</exception>
        public override unsafe String ToString()
        {
            // First try with a 1 KB buffer; the native call returns the required size through
            // answer_size if it is too small.
            byte[] answer = new byte[1024];
            UInt64 answer_size = (UInt64)answer.Length;

            UInt32 err;
            fixed (byte *ptr = answer)
            {
                err = cg_msg_dump(_handle, _schemeHandle, (IntPtr)ptr, ref answer_size);
            }

            if(err == (UInt32) ErrorCode.BufferTooSmall)
            {
                // Retries with the size reported by the first call, e.g. 3000 bytes when the dump
                // did not fit in 1024.
                byte[] fixanswer = new byte[answer_size];
                answer_size = (UInt64)fixanswer.Length;
                fixed (byte *ptr = fixanswer)
                {
                    err = cg_msg_dump(_handle, _schemeHandle, (IntPtr)ptr, ref answer_size);
                }
                if(err == 0)
                {
                    // answer_size counts the terminating zero, so one byte is dropped: a size of
                    // 12 gives an 11-byte string.
                    return enc1251.GetString(fixanswer, 0, (int)answer_size - 1);
                }
            }
            else if(err == 0)
            {
                return enc1251.GetString(answer, 0, (int)answer_size - 1);
            }

            // Any other error, or a failed retry, ends here with a generic failure code rather
            // than the native one.
            throw new CGateException((uint)ErrorCode.Internal, "Failed to compose str from message");
        }


    }
    public class TimeMessage: Message
    {
        internal TimeMessage(MessageType type, cg_msg_t msg, IntPtr handle) :
            base(type, msg, handle)
        {
            // Time data is one 64-bit microsecond count at the start of the payload; msg.data must
            // be non-null.
            USec = Marshal.ReadInt64(msg.data);
        }

        /// <summary>
        /// Usec
        /// </summary>
        /// <value>Usec</value>
        public Int64 USec { get; internal set; }
    }

    public class OpenMessage: Message
    {
        internal OpenMessage(MessageType type, cg_msg_t msg, IntPtr handle) :
            base(type, msg, handle)
        {
        }
    }

    public class CloseMessage: Message
    {
        internal CloseMessage(MessageType type, cg_msg_t msg, IntPtr handle) :
            base(type, msg, handle)
        {
            // The payload's first 32 bits are read as the close reason.
            CloseReason = (Reason)Marshal.ReadInt32(msg.data);
        }

        /// <summary>
        /// Reason of close
        /// </summary>
        /// <value>Reason of close</value>
        public Reason CloseReason { get; internal set; }
    }

    /// <summary>
    /// Begin of transaction
    /// </summary>
    public class TnBeginMessage: Message
    {
        internal TnBeginMessage(MessageType type, cg_msg_t msg, IntPtr handle) :
            base(type, msg, handle)
        {
        }
    }

    /// <summary>
    /// End of transaction
    /// </summary>
    public class TnCommitMessage: Message
    {
        internal TnCommitMessage(MessageType type, cg_msg_t msg, IntPtr handle) :
            base(type, msg, handle)
        {
        }
    }

    /// <summary>
    /// Timeout message
    /// </summary>
    public class P2MQTimeOutMessage: Message
    {
        internal P2MQTimeOutMessage(MessageType type, cg_msg_t msg, IntPtr handle) :
            base(type, msg, handle)
        {
        }

        /// <summary>
        /// User Id
        /// </summary>
        /// <value>User id</value>
        public uint UserId { get; internal set; }
    }

    /// <summary>
    /// Life number change message
    /// </summary>
    public class P2ReplLifeNumMessage: Message
    {
        internal P2ReplLifeNumMessage(MessageType type, cg_msg_t msg, IntPtr handle) :
            base(type, msg, handle)
        {
            cg_data_lifenum_t data = (cg_data_lifenum_t) Marshal.PtrToStructure(msg.data, typeof (cg_data_lifenum_t));

            LifeNumber = data.life_number;
            Flags = data.flags;
        }

        /// <summary>
        /// Life number
        /// </summary>
        /// <value>Life number</value>
        public uint LifeNumber { get; internal set; }

        /// <summary>
        /// Flags
        /// </summary>
        /// <value>Flags.(Currently this is 0 - reserved for future usage)</value>
        public uint Flags { get; internal set; }
    }

    /// <summary>
    /// Message for purge of buffered stream data
    /// </summary>
    public class P2ReplClearDeletedMessage: Message
    {
        public const Int64 MaxRevision = Int64.MaxValue;

        internal P2ReplClearDeletedMessage(MessageType type, cg_msg_t msg, IntPtr handle) :
            base(type, msg, handle)
        {
            cg_data_cleardeleted_t data = (cg_data_cleardeleted_t) Marshal.PtrToStructure(msg.data, typeof (cg_data_cleardeleted_t));

            setClearDelete(data);
        }

        internal void setClearDelete(cg_data_cleardeleted_t data)
        {
            TableIdx = data.table_idx;
            TableRev = data.table_rev;
            Flags = data.flags;

        }
        /// <summary>
        /// Destroy all records with table_idx less or equal to specified value.
        /// If value is 0, all cleaning up messages will be ignored (including this one).
        /// </summary>
        /// <value>Table table_idx</value>
        public uint TableIdx { get; internal set; }

        /// <summary>
        /// Destroy all records with table_rev less or equal to specified value.
        /// If value is equal to max_rev (i.e. (2^^64)-1), this message will destroy all records with respective table_idx.
        /// This effectively will stop any replication related to that particular record structure with table_idx.
        /// If value is not max_rev, but table_rev is less than previously described max_rev value in some previous message,
        /// this message will remove any records with table_rev less or equal to specified one, but will not disable
        /// replication for records with same table_idx.
        /// </summary>
        /// <value>Table table_rev</value>
        public Int64 TableRev { get; internal set; }

        /// <summary>
        /// Reserved for future usage. Currently must be 0
        /// </summary>
        /// <value>Flags</value>
        public uint Flags {get; internal set; }
    }

    /// <summary>
    /// P2 replication online message
    /// </summary>
    public class P2ReplOnlineMessage: Message
    {
        internal P2ReplOnlineMessage(MessageType type, cg_msg_t msg, IntPtr handle) :
            base(type, msg, handle)
        {
        }
    }

    /// <summary>
    /// P2 replication state report message
    /// </summary>
    public class P2ReplStateMessage: Message
    {
        internal P2ReplStateMessage(MessageType type, cg_msg_t msg, IntPtr handle) :
            base(type, msg, handle)
        {
            ReplState = Marshal.PtrToStringAnsi(msg.data);

        }
        /// <summary>
        /// Returns replication state string
        /// </summary>
        /// <value>Replication state string</value>
        public String ReplState { get; internal set; }
    }

    /// <summary>
    /// Message factory
    /// </summary>
    class MessageFactory
    {
        /// <summary>
        /// Create message
        /// </summary>
        /// <param name="msg">Source message</param>
        /// <param name="handle">Source handle</param>
        /// <param name="scheme">Message scheme</param>
        /// <returns>Generated message</returns>
        internal static Message create(cg_msg_t msg, IntPtr handle, SchemeDesc scheme, Publisher producer)
        {
            // Maps each native type to its wrapper; data kinds need the scheme, and an unknown
            // type still gets a plain Message.
            switch((cg_msg_type)msg.type)
            {
                case cg_msg_type.CG_MSG_OPEN:
                    return new OpenMessage(MessageType.MsgOpen, msg, handle);
                case cg_msg_type.CG_MSG_CLOSE:
                    return new CloseMessage(MessageType.MsgClose, msg, handle);
                case cg_msg_type.CG_MSG_TIME:
                    return new TimeMessage(MessageType.MsgTime, msg, handle);
                
                case cg_msg_type.CG_MSG_TNBEGIN:
                    return new TnBeginMessage(MessageType.MsgTnBegin, msg, handle);
                case cg_msg_type.CG_MSG_TNCOMMIT:
                    return new TnCommitMessage(MessageType.MsgTnCommit, msg, handle);

                case cg_msg_type.CG_MSG_P2MQ_TIMEOUT:
                    return new P2MQTimeOutMessage(MessageType.MsgP2MQTimeout, msg, handle);
                case cg_msg_type.CG_MSG_P2REPL_LIFENUM:
                    return new P2ReplLifeNumMessage(MessageType.MsgP2ReplLifeNum, msg, handle);
                case cg_msg_type.CG_MSG_P2REPL_CLEARDELETED:
                    return new P2ReplClearDeletedMessage(MessageType.MsgP2ReplClearDeleted, msg, handle);
                case cg_msg_type.CG_MSG_P2REPL_ONLINE:
                    return new P2ReplOnlineMessage(MessageType.MsgP2ReplOnline, msg, handle);
                case cg_msg_type.CG_MSG_P2REPL_REPLSTATE:
                    return new P2ReplStateMessage(MessageType.MsgP2ReplReplState, msg, handle);

                case cg_msg_type.CG_MSG_STREAM_DATA:
                    return new StreamDataMessage(MessageType.MsgStreamData, msg, handle, scheme);

                case cg_msg_type.CG_MSG_DATA:
                    // Only data messages keep the producer, so only they free their native memory
                    // through the publisher on dispose.
                    return new DataMessage(MessageType.MsgData, msg, handle, scheme, producer);

                default:
                    return new Message(MessageType.MsgUnknown, msg, handle);
            }

        }
    }
}
