using System;
using System.Runtime.InteropServices;
using ru.torreren.cgate.message;

namespace ru.torreren.cgate
{
    /// <summary>
    /// Wraps one native publisher handle; every call after Dispose passes a zero handle to the
    /// native library.
    /// </summary>
    public class Publisher: IDisposable
    {
        private IntPtr _handle = IntPtr.Zero;

        [DllImport(CGate.CGDLL, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 cg_pub_new(IntPtr conn, string param, ref IntPtr phandle);
        [DllImport(CGate.CGDLL, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 cg_pub_destroy(IntPtr handle);
        [DllImport(CGate.CGDLL, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 cg_pub_open(IntPtr handle, string settings);
        [DllImport(CGate.CGDLL, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 cg_pub_close(IntPtr handle);
        [DllImport(CGate.CGDLL, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 cg_pub_getstate(IntPtr handle, out UInt32 state);
        [DllImport(CGate.CGDLL, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 cg_pub_getscheme(IntPtr handle, out IntPtr scheme);

        [DllImport(CGate.CGDLL, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 cg_pub_msgnew(IntPtr handle, UInt32 idtype, IntPtr id, out IntPtr msgptr);
        [DllImport(CGate.CGDLL, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 cg_pub_post(IntPtr handle, IntPtr msg, UInt32 flags);
        
        public Publisher(Connection conn, String settings)
        {
            // The handle is written only through this out parameter; if creation fails it stays
            // zero and Dispose does nothing.
            UInt32 err = cg_pub_new(conn.Handle, settings, ref _handle);
            if(err != 0) throw new CGateException(err, "Failed to create publisher");
        }
        
        ////////////////////////////////////////////////////////////////////////
        
        /// <summary>
        /// Open publisher
        /// </summary>
        /// <param name="settings">Override settings for opening this publisher</param>
        /// <exception cref="CGateException"/>
        public void Open(String settings)
        {
            UInt32 err = cg_pub_open(_handle, settings);
            if(err != 0) throw new CGateException(err, "Failed to open publisher");
        }


        /// <summary>
        /// Open publisher via connection settings
        /// </summary>
        /// <exception cref="CGateException"/>
        public void Open()
        {
            // An empty string is passed as the override, so the publisher opens with the settings
            // given at creation.
            Open("");
        }


        /// <summary>
        /// Close publisher
        /// </summary>
        /// <exception cref="CGateException"/>
        public void Close()
        {
            UInt32 err = cg_pub_close(_handle);
            if(err != 0) throw new CGateException(err, "Failed to close publisher");
        }
        
        /// <summary>
        /// Query state of publisher
        /// </summary>
        /// <value>State of publisher</value>
        public State State
        {
            get
            {
                UInt32 v;
                // A failed state query is reported as State.Error rather than as an exception.
                if(cg_pub_getstate(_handle, out v) != 0) return State.Error;
                return (State)v; 
            }
        }

        /// <summary>
        /// Returns scheme of publisher(if it was loaded or created). 
        /// </summary>
        /// <value>Scheme of publisher.</value>
        public SchemeDesc Scheme
        {
            get
            {
                IntPtr schemePtr;
                UInt32 err = cg_pub_getscheme(_handle, out schemePtr);
                // A non-zero error or a null scheme pointer both yield null instead of throwing,
                // so callers must check for null.
                if(err != 0 || schemePtr == IntPtr.Zero) {
                    CGate.LogDebug(String.Format("Can't get scheme {0} \"{1}\" ", err, CGate.GetErrorDesc((ErrorCode)err)));
                    return null;
                }                
                // The scheme is passed with owner false: the publisher owns the native scheme, so
                // disposing this SchemeDesc never destroys it.
                return new SchemeDesc((cg_scheme_desc_t)Marshal.PtrToStructure(schemePtr, typeof(cg_scheme_desc_t)), schemePtr, false);
            }
        }

        ////////////////////////////////////////////////////////////////////////
        
        internal IntPtr Handle { get { return _handle; } }

        /////////////////////////////////////////////////////////////////////////
        
        /// <summary>
        /// Create new message
        ///
        /// If idtype is KeyName then id must be a String and is interpreted as message name.
        /// If idtype is KeyId then id is interpreted as message type id.
        /// </summary>
        /// <param name="idtype">Kind of message key</param>
        /// <param name="id">Message id or name</param>
        /// <returns>New message</returns>
        /// <exception cref="ArgumentException">Bad id type</exception>
        /// <exception cref="CGateException">Failed to create message</exception>
        public Message NewMessage(MessageKeyType idtype, object id)
        {
            // Native id buffer, freed in the finally block below whatever the outcome, including
            // when msgnew throws.
            IntPtr idview = IntPtr.Zero;

            switch(idtype)
            {
                case MessageKeyType.KeyName:
                    String idname = id as String;
                    // Checks id rather than idname, so a null id also fails here before any
                    // unmanaged memory is allocated.
                    if(id is String == false)
                        throw new ArgumentException("Bad id type: " + MessageKeyType.KeyName);

                    idview = Marshal.StringToHGlobalAnsi(idname);
                    break;

                case MessageKeyType.KeyId:
                // KeyIndex takes the same path as KeyId and is passed to the native call as 0.
                case MessageKeyType.KeyIndex:
                    // Four bytes hold one Int32 id; Convert.ToInt32 throws for non-numeric ids
                    // before the block is allocated.
                    {
                        Int32 i = Convert.ToInt32(id);
                        idview = Marshal.AllocHGlobal(4);
                        Marshal.WriteInt32(idview, i);
                    }
                    break;

                default:
                    throw new ArgumentException("Bad id type: unknown type");
            }

            try {
                IntPtr msgh;
                UInt32 err = cg_pub_msgnew(_handle, (uint)idtype, idview, out msgh);
                if(err != 0) 
                    throw new CGateException(err, "Create NewMessage failed");

                cg_msg_t msgs = (cg_msg_t)  Marshal.PtrToStructure(msgh, typeof(cg_msg_t));

                // Scheme is read again on each call and may be null; the factory passes it to data
                // messages, which need it to resolve their description.
                return MessageFactory.create(msgs, msgh, Scheme, this);
            }
            finally {
                Marshal.FreeHGlobal(idview);
            }
        }

        /// <summary>
        /// Post message
        /// </summary>
        /// <param name="message">Message for post</param>
        /// <param name="flags">Flags for post</param>
        /// <exception cref="CGateException">Failed to post message</exception>
        public  void Post(Message message, PublishFlag flags)
        {
            UInt32 err = cg_pub_post(_handle, message.Handle, (UInt32) flags);
            if(err != 0)
                throw new CGateException(err, "Publisher Post failed");
        }
        /// <summary>
        /// Destroy publisher
        /// </summary>
        public void Dispose()
        {
            // Makes Dispose idempotent: a second call, or a call after failed construction, does
            // nothing.
            if(_handle == IntPtr.Zero) return;
            cg_pub_destroy(_handle);
            _handle = IntPtr.Zero;
        }
    }


}
