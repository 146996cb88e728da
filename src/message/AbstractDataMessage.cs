using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using ru.torreren.cgate;

namespace ru.torreren.cgate.message
{
    /// <summary>
    /// Message with data
    /// </summary>
    public class AbstractDataMessage : Message
    {
        private Value[] _fieldsByIndex;
        private Dictionary<String, Value> _fieldsByName;

        protected MessageDesc _msgDesc;

        /// <summary>
        /// Create new message from DLL-handle
        /// </summary>
        /// <param name="type">Type of message</param>
        /// <param name="msg">Message structure</param>
        /// <param name="handle">Message Handle</param>
        internal AbstractDataMessage(MessageType type, cg_msg_t msg, IntPtr handle) 
            : base(type, msg, handle) 
        {
        }

        internal AbstractDataMessage()
        {
        }

        /// <summary>
        /// Builds one Value per field in scheme order, so Fields[i] matches _msgDesc.Fields[i]; it
        /// needs the description set first.
        /// </summary>
        protected void initValues()
        {
            _fieldsByIndex = new Value[_msgDesc.Fields.Length];

            int index = 0;
            foreach (FieldDesc fieldDesc in _msgDesc.Fields)
            {
                _fieldsByIndex[index] =  Value.initValue(this, fieldDesc);
                index++;
            }
        }


        /// <summary>
        /// Shares the Value objects made by initValues, so lookup by index and by name return the
        /// same instances.
        /// </summary>
        protected void initValuesByName()
        {
            if(_fieldsByIndex == null)
            {
                initValues();
            }

            _fieldsByName = new Dictionary<String, Value>();
            int index = 0;
            foreach (FieldDesc fieldDesc in _msgDesc.Fields)
            {
                // The indexer assigns, so a repeated name keeps the later field instead of
                // throwing.
                _fieldsByName[fieldDesc.Name] = _fieldsByIndex[index];
                index++;
            }
        }

        internal void setMessageDesc(MessageDesc messageDesc)
        {
            _msgDesc = messageDesc;
        }

        /// <summary>
        /// Returns fields of message
        /// </summary>
        /// <value>Fields of message.</value>
        public Value[] Fields
        {
            get 
            {
                if(_fieldsByIndex == null)
                {
                    initValues();    
                }
                return _fieldsByIndex;    
            }
        }

        /// <summary>
        /// Get field of messsge
        /// </summary>
        /// <value>Field with specified name</value>
        /// <param name="key">Field name</param>
        public Value this[String key]
        {
            get {
                if(_fieldsByName == null)
                {
                    initValuesByName();
                }
                Value value;
                // An unknown field name gives null, not an exception.
                if(_fieldsByName.TryGetValue(key, out value))
                {
                    return value;
                }

                return null;
            }
        }
    }

    public class TestDataMessage : AbstractDataMessage
    {
        public TestDataMessage(MessageDesc desc)
        {
            // The stream is built over a managed buffer that stays pinned for the message's life,
            // so the stream pointer stays valid; the finalizer releases the pin.
            _messageBuffer = new byte[desc.Size];
            _messagePin = GCHandle.Alloc(_messageBuffer, GCHandleType.Pinned);
            unsafe
            {
                byte* buffer = (byte*)_messagePin.AddrOfPinnedObject();
                _memoryStream = new UnmanagedMemoryStream(buffer, (long)desc.Size, (long)desc.Size, FileAccess.ReadWrite);
            }

            setMessageDesc(desc);    
        }

        private byte[] _messageBuffer;
        private GCHandle _messagePin;

        ~TestDataMessage()
        {
            if(_messagePin.IsAllocated) _messagePin.Free();
        }
    }

    /// <summary>
    /// Stream data message
    /// </summary>
    public class StreamDataMessage: AbstractDataMessage
    {
        private cg_msg_streamdata_t _stream_msg;

        /// <summary>
        /// New message
        /// </summary>
        /// <param name="type">Message type</param>
        /// <param name="msg">Message representation</param>
        /// <param name="handle">Message native handle</param>
        internal StreamDataMessage(MessageType type, cg_msg_t msg, IntPtr handle, SchemeDesc schemeDesc) : 
            base(type, msg, handle)
        {
            _schemeHandle = schemeDesc.SchemeHandle();
            // Re-reads the native handle as the stream-data layout to get the index, id and
            // revision.
            _stream_msg = (cg_msg_streamdata_t) Marshal.PtrToStructure(handle, typeof (cg_msg_streamdata_t));

            // msg_index is a local scheme index into Messages, not the message id, so it must come
            // from the same scheme.
            setMessageDesc(schemeDesc.Messages[_stream_msg.msg_index]);
        }

        /// <summary>
        /// Local scheme index of message
        /// </summary>
        /// <value>Local scheme index of message</value>
        public long MsgIndex
        {
            get {return (long)_stream_msg.msg_index;}
        }

        /// <summary>
        /// Scheme Id of message
        /// </summary>
        /// <value>Scheme id of message</value>
        public uint MsgId
        {
            get {return _stream_msg.msg_id;}
        }
        
        /// <summary>
        /// Name of message
        /// </summary>
        /// <value>Name of message</value>
        public String MsgName
        {
            get { return _msgDesc.Name;}
        }

        /// <summary>
        /// Returns revision of replication log
        /// </summary>
        /// <value>Revision of replication log</value>
        public Int64 Rev
        {
            get { return _stream_msg.rev; }
        }

    }

    /// <summary>
    /// Data message
    /// </summary>
    public class DataMessage: AbstractDataMessage
    {
        private cg_msg_data_t _data_msg;
        private Publisher _producerPub;

        /// <summary>
        /// New message
        /// </summary>
        /// <param name="type">Message type</param>
        /// <param name="msg">Message representation</param>
        /// <param name="handle">Message native handle</param>
        internal DataMessage(MessageType type, cg_msg_t msg, IntPtr handle, SchemeDesc schemeDesc, Publisher producerPub) : 
            base(type, msg, handle)
        {
            _schemeHandle = schemeDesc.SchemeHandle();
            _data_msg = (cg_msg_data_t) Marshal.PtrToStructure(handle, typeof (cg_msg_data_t));

            setMessageDesc(schemeDesc.Messages[_data_msg.msg_index]);


            _producerPub = producerPub;


        }
        /// <summary>
        /// Local scheme index of message
        /// </summary>
        /// <value>Local scheme index of message</value>
        public long MsgIndex
        {
            get {return (long)_data_msg.msg_index;}
        }

        /// <summary>
        /// Scheme Id of message
        /// </summary>
        /// <value>Scheme id of message</value>
        public uint MsgId
        {
            get {return _data_msg.msg_id;}
        }

        /// <summary>
        /// Name of message
        /// </summary>
        /// <value>Name of message</value>
        public string MsgName
        {
            get { return _msgDesc.Name;}
        }

        /// <summary>
        /// Message address
        /// </summary>
        /// <value>Message address</value>
        public string Adress
        {
            get { return _data_msg.addr == IntPtr.Zero ? null : Marshal.PtrToStringAnsi(_data_msg.addr); }
        }

        /// <summary>
        /// User Id assigned by producer
        /// </summary>
        /// <value>User id assigned by producer</value>
        public UInt32 UserId
        {
            get { return (UInt32)_data_msg.user_id; }
            set
            {
                _data_msg.user_id = value;
                // Writes the whole struct back to native memory, so a changed UserId reaches the
                // native message before posting.
                Marshal.StructureToPtr(_data_msg, _handle, false);
            } 
        }


        #region Dispose pattern
        /// <summary>
        /// Release message
        /// </summary>
        public override void Dispose()
        {
            if(_handle == IntPtr.Zero) return;

            // Only messages made by a publisher are freed here; messages without a producer leave
            // their memory to the native side.
            if(_producerPub != null)
            {
                cg_pub_msgfree(_producerPub.Handle, _handle);
            }
            _handle = IntPtr.Zero;


        }
        #endregion

        [DllImport(CGate.CGDLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern UInt32 cg_pub_msgfree(IntPtr pub, IntPtr msgptr);
        /// <summary>
        /// The finalizer frees the native message too, so a message never disposed still returns
        /// its memory to the publisher.
        /// </summary>
        ~DataMessage()
        {
            Dispose();
        }
    }
}
