using System;

namespace ru.torreren.cgate
{
    /// <summary>
    /// Error codes returned by CGate.
    /// </summary>
    public enum ErrorCode : uint
    {
        /// <summary>
        /// Numeric values are shared with the native library and compared against its return codes,
        /// so they must not change.
        /// </summary>
        Ok = 0,
        Internal = 0x20000,
        InvalidArgument = 0x20001,
        Unsupported = 0x20002,
        TimeOut = 0x20003,
        More = 0x20004,
        IncorrectState = 0x20005,
        Duplicated = 0x20006,
        /// <summary>
        /// Returned by cg_getstr when the output buffer is short, and Value.asString retries once
        /// on it.
        /// </summary>
        BufferTooSmall = 0x20007,
        OverFlow = 0x20008,
        UnderFlow = 0x20009,
        Eof = 0x2000A,
        /// <summary>
        /// Codes in 0x3xxxx are raised by this managed layer for failed type conversions, apart
        /// from the 0x2xxxx codes.
        /// </summary>
        BadCast = 0x30000,
        AlreadyDestroyed = 0x30001
    }

    /// <summary>
    /// Message key type enumeration.
    /// </summary>
    /// <remarks>
    /// Type of message key used in SubscribeById/SubscribeByName methods for defining which subscription mode will be set.
    /// DEPRECATED. Not used. Left for backward compatibility.
    /// </remarks>
    public enum MessageKeyType : uint
    {
        /// <summary>
        /// Index in message description.
        /// DEPRECATED. Not used. Left for backward compatibility.
        /// </summary>
        KeyIndex = 0,

        /// <summary>
        /// Message Id.
        /// DEPRECATED. Not used. Left for backward compatibility.
        /// </summary>
        KeyId = 1,

        /// <summary>
        /// Message name.
        /// DEPRECATED. Not used. Left for backward compatibility.
        /// </summary>
        KeyName = 2
    }

    /// <summary>
    /// Publish flags. Used in Publish* methods of Connection class for changing behavior of methods.
    /// </summary>
    public enum PublishFlag
    {
        // -------------------------------------------------------------
        // QueryManipulateFlags
        // -------------------------------------------------------------

        /// <summary>
        /// Reply is required.
        /// Protocol Tcp/P2Tcp takes this flag into account.
        /// Other protocol just ignore it.
        /// </summary>
        NeedReply = 0x00000001,
    }

    /// <summary>
    /// Reason of state change.
    /// </summary>
    public enum Reason : uint
    {
        Undefined = 0, // Reason undefined
        User = 1, // State is changed by user
        Error = 2, // State is changed due to some error
        Done = 3,  // Operation was completed successfully
        SnapshotDone = 4, // Snapshot transmitting completed
    }

    /// <summary>
    /// Sort order of index field.
    /// </summary>
    public enum SortOrder : int
    {
        /// <summary>
        /// Ascending sort order.
        /// </summary>
        Asc = 0,

        /// <summary>
        /// Descending sort order.
        /// </summary>
        Desc = 1
    }

    /// <summary>
    /// States of Establishing/Closing Process.
    /// </summary>
    public enum State : int
    {
        /// <summary>
        /// Implicit values 0..3 follow declaration order, so reordering changes the numbers.
        /// </summary>
        Closed, // Connection is closed
        Error, // Connection closed in error state
        Opening, // Connection is not closed yet
        Active // Connection is active
    }

    /// <summary>
    /// Mirrors a native struct that is read from unmanaged memory. Field order and types must match
    /// the native layout exactly, and the private fields are kept only to preserve offsets.
    /// </summary>
    internal struct cg_field_desc_t
    {
        public IntPtr next;		/* pointer to the next (sibling) field desc */
        public UInt32 id;		/* unique field id */
        public IntPtr name;		/* name of field */
        public IntPtr desc;		/* multi line description of field */
        public IntPtr type;		/* field data type */
        public UInt64 size;		/* size of the field in bytes */
        public UInt64 offset;	/* offset of the field from message start */
        public IntPtr def_value;	/* default value for initialize the field */

        /// <summary>
        /// Zero means the field has no set of allowed values.
        /// </summary>
        UInt64 num_values;	/* if zero => no set of allowed values*/
        IntPtr values;
        public IntPtr hints;

        /// <summary>
        /// Zero means no count limit.
        /// </summary>
        UInt64 max_count;	/* count limit for array fields or zero */
        IntPtr count_field;
        IntPtr type_msg;
    }

    internal struct cg_index_desc_t
    {
        public IntPtr next;
        /// <summary>
        /// Zero marks the primary index; a nonzero value marks a foreign index.
        /// </summary>
        public UInt64 num_fields;		/* if zero => primary index, nonzero => foreign index */
        public IntPtr fields;
        public IntPtr name;
        public IntPtr desc;
        public IntPtr hints;
    }

    internal struct cg_indexfield_desc_t
    {
        public IntPtr next;
        public IntPtr field;
        /// <summary>
        /// Expected to match SortOrder: 0 for Asc, 1 for Desc.
        /// </summary>
        public UInt32 sort_order;
    }

    /// <summary>
    /// Native message layout. The order of its fields must stay as declared.
    /// </summary>
    internal struct cg_message_desc_t
    {
        public IntPtr next;			/* ptr to next message description */
        public UInt64 size;			/* data section size */
        public UInt64 num_fields;		/* number of fields total */
        public IntPtr fields;		/* the head field list ptr */
        public UInt32 id;			/* id of message type */
        public IntPtr name;			/* name of message type */
        public IntPtr desc;			/* description */
        public IntPtr hints;			/* array of hints or null */
        public UInt64 num_indices;		/* indices total count */
        public IntPtr indices;		/* first element of linked list of index descriptions or null */
        /// <summary>
        /// Zero means no alignment is given.
        /// </summary>
        public UInt64 align;			/* message alignment in bytes or zero */
    }

    internal struct cg_scheme_desc_t
    {
        /// <summary>
        /// Kept only so that the public fields after it sit at their native offsets.
        /// </summary>
        UInt32 scheme_type;	                    /* scheme type */
        UInt32 features;		                /* features present in this scheme, bitwise */ 
        public UInt64 num_messages;             /* number of messages in this scheme */
        public IntPtr messages;	            	/* the head list of descriptions or NULL */
        public IntPtr hints;	        		/* array of scheme hints or NULL */
    }

    /// <summary>
    /// Native key/value list node; next chains to the following pair.
    /// </summary>
    internal struct cg_value_pair_t
    {
        public IntPtr next;
        public IntPtr key;
        public IntPtr value;
    }
}
