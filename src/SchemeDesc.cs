/*
 * Turns a native scheme description into managed objects by walking its linked lists through each
 * node's next pointer: the scheme's messages, each message's fields and indices, each index's
 * fields, and the hint lists at every level. All strings and default values are copied into
 * managed memory, so the resulting objects hold no native pointers. SchemeFromUrl creates a native
 * scheme and returns a SchemeDesc that owns it, while a SchemeDesc built with schemeOwner false
 * only wraps a handle freed elsewhere. FieldDescType parses each field's type string into a kind
 * plus a precision and a scale. Dispose destroys the native scheme only when this object owns it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace ru.torreren.cgate
{
    public class FieldDescType
    {
        public enum TypeEnum
        {
          i1,
          i2,
          i4,
          i8,
          u1,
          u2,
          u4,
          u8,
          c,
          b,
          d,
          s,
          t,
          f,
          a
        }

        /// <summary>
        /// The first character picks the kind, and for 'i' and 'u' the second must be 1, 2, 4 or 8:
        /// "i4" gives i4, while "u3" or an unknown first letter throws CGateException with
        /// InvalidArgument. An empty string, or a bare "i" or "u", throws IndexOutOfRangeException
        /// on the character read.
        /// </summary>
        public FieldDescType(String typeName)
        {
            String[] subTokens = new String[0];

            switch(typeName[0])
            {
                case 'i':
                    //Signed integer
                    switch(typeName[1])
                    {
                        case '1':
                            Type = TypeEnum.i1;
                            break;
                        case '2':
                            Type = TypeEnum.i2;
                            break;
                        case '4':
                            Type = TypeEnum.i4;
                            break;
                        case '8':
                            Type = TypeEnum.i8;
                            break;
                        default:
                            throw new CGateException((uint)ErrorCode.InvalidArgument, 
                                    String.Format("Wrong field type \"{0}\"", typeName));
                    }
                    break;

                case 'u':
                    //Unsigned
                    switch(typeName[1])
                    {
                        case '1':
                            Type = TypeEnum.u1;
                            break;
                        case '2':
                            Type = TypeEnum.u2;
                            break;
                        case '4':
                            Type = TypeEnum.u4;
                            break;
                        case '8':
                            Type = TypeEnum.u8;
                            break;
                        default:
                            throw new CGateException((uint)ErrorCode.InvalidArgument, 
                                    String.Format("Wrong field type \"{0}\"", typeName));
                    }
                    break;

                case 'c':
                    Type = TypeEnum.c;
                    break;

                case 'b':
                    Type = TypeEnum.b;
                    break;

                case 'd':
                    Type = TypeEnum.d;
                    break;

                case 's':
                    Type = TypeEnum.s;
                    break;

                case 't':
                    Type = TypeEnum.t;
                    break;

                case 'f':
                    Type = TypeEnum.f;
                    break;

                case 'a':
                    Type = TypeEnum.a;
                    break;

                default:
                    throw new CGateException((uint)ErrorCode.InvalidArgument, 
                            String.Format("Wrong field type \"{0}\"", typeName));
            }

            // Only c, b, d and s carry a number after the letter. The text after the first
            // character is split on '.', and the first piece becomes Precision, so "c20" gives 20
            // and "d16.5" gives 16. A missing or non-numeric piece makes Convert.ToInt32 throw.
            Precision = 0;
            if(Type == TypeEnum.c || Type == TypeEnum.b || Type == TypeEnum.d || Type == TypeEnum.s)
            {
                subTokens = typeName.Substring(1).Split(new Char [] {'.'});
                Precision = Convert.ToInt32(subTokens[0]);
            }

            // For d and s the piece after the dot becomes Scale, so "d16.5" gives Scale 5. A d or
            // s string with no dot has no subTokens[1], and the index throws. Every other kind
            // keeps Precision and Scale at 0.
            Scale = 0;
            if(Type == TypeEnum.d || Type == TypeEnum.s)
            {
                Scale = Convert.ToInt32(subTokens[1]);
            }
        }

        public Int32 Precision {
            get;
        }

        public Int32 Scale {
            get;
        }

        public TypeEnum Type {
            get;
        }
    }

    /// <summary>
    /// Field description
    /// </summary>
    public class FieldDesc
    {
        /// <summary>
        /// Name and Type are always read, but Desc only when its pointer is non-zero, so it stays
        /// null otherwise. The Type string is parsed right away, so an unrecognised type makes this
        /// whole constructor throw.
        /// </summary>
        internal FieldDesc(cg_field_desc_t desc)
        {
            Id = desc.id;
            Name = Marshal.PtrToStringAnsi(desc.name);
            if(desc.desc != IntPtr.Zero)
                Desc = Marshal.PtrToStringAnsi(desc.desc);

            Type = Marshal.PtrToStringAnsi(desc.type);
            TypeDecriptor = new FieldDescType(Type);
            Size = desc.size;
            Offset = desc.offset;

            // DefaultValue receives a copy of exactly Size bytes and stays null when the field has
            // no default.
            if(desc.def_value != IntPtr.Zero)
            {
                DefaultValue = new byte[Size];
                Marshal.Copy(desc.def_value, DefaultValue, 0, (int)Size);
            }

            // Each hint node maps its key to its value string, or to null when the value pointer
            // is zero. The indexer overwrites, so a repeated key keeps the last value in the list.
            Hints = new Hashtable();
            {
                IntPtr hint = desc.hints;
                while(hint != IntPtr.Zero)
                {
                    cg_value_pair_t pair = (cg_value_pair_t)Marshal.PtrToStructure(hint, typeof(cg_value_pair_t));

                    String hintKey = Marshal.PtrToStringAnsi(pair.key);
                    String hintValue = pair.value == IntPtr.Zero ? null : Marshal.PtrToStringAnsi(pair.value);
                    Hints[hintKey] = hintValue;
                    hint = pair.next;
                }
            }
        }

        public UInt32 Id { get; internal set; }

        public String Name { get; internal set; }

        public String Desc { get; internal set; }

        public String Type { get; internal set; }

        public FieldDescType TypeDecriptor {
            get; internal set;
        }
        
        public UInt64 Size { get; internal set; }
    
        public UInt64 Offset { get; internal set; }

        public byte[] DefaultValue { get; internal set; }

        public Hashtable Hints {
            get; internal set;
        }
    }

    public class IndexFieldDesc 
    {
        internal IndexFieldDesc(cg_indexfield_desc_t desc)
        {
            // The index entry holds only a pointer to the full field description, which is
            // marshalled here and parsed like any other field.
            cg_field_desc_t fieldDesc = (cg_field_desc_t) Marshal.PtrToStructure(desc.field, typeof (cg_field_desc_t));

            Field = new FieldDesc(fieldDesc);

            // A sort_order of 0 means ascending and any other value means descending.
            SortOrder = desc.sort_order == 0 ? SortOrder.Asc : SortOrder.Desc;
        }

        public FieldDesc Field {
            get; internal set;
        }

        public SortOrder SortOrder {
            get; internal set;
        }
    }

    public class IndexDesc
    {
        internal IndexDesc(cg_index_desc_t desc)
        {
            Name = Marshal.PtrToStringAnsi(desc.name);

            if(desc.desc != IntPtr.Zero)
                Desc = Marshal.PtrToStringAnsi(desc.desc);

            Hints = new Hashtable();
            {
                IntPtr hint = desc.hints;
                while(hint != IntPtr.Zero)
                {
                    cg_value_pair_t pair = (cg_value_pair_t)Marshal.PtrToStructure(hint, typeof(cg_value_pair_t));

                    String hintKey = Marshal.PtrToStringAnsi(pair.key);
                    String hintValue = pair.value == IntPtr.Zero ? null : Marshal.PtrToStringAnsi(pair.value);
                    Hints[hintKey] = hintValue;
                    hint = pair.next;
                }
            }

            // The array is sized from num_fields but filled by following next pointers, so the
            // list length is expected to equal the count. A longer list throws
            // IndexOutOfRangeException, and a shorter one leaves trailing null entries.
            IndexFields = new IndexFieldDesc[desc.num_fields];
            {
                IntPtr field = desc.fields;
                int index = 0;
                while(field != IntPtr.Zero)
                {
                    cg_indexfield_desc_t cur = (cg_indexfield_desc_t) Marshal.PtrToStructure(field, typeof (cg_indexfield_desc_t));

                    IndexFields[index] = new IndexFieldDesc(cur);

                    field = cur.next;
                    index++;
                }
            }
        }

        public IndexFieldDesc[] IndexFields {
            get; internal set;
        }

        public String Name {
            get; internal set;
        }

        public String Desc {
            get; internal set;
        }

        public Hashtable Hints {
            get; internal set;
        }
    }


    /// <summary>
    /// Message description
    /// </summary>
    public class MessageDesc
    {
        /// <summary>
        /// Maps each name to the same FieldDesc object stored in Fields, so both views see one
        /// instance.
        /// </summary>
        Dictionary<String, FieldDesc> _fieldByName = new Dictionary<string, FieldDesc>();

        internal MessageDesc(cg_message_desc_t desc)
        {
            Id = desc.id;
            Name = Marshal.PtrToStringAnsi(desc.name);
            if(desc.desc != IntPtr.Zero)
                Desc = Marshal.PtrToStringAnsi(desc.desc);
            Size = desc.size;
            Align = desc.align;

            Hints = new Hashtable();
            {
                IntPtr hint = desc.hints;
                while(hint != IntPtr.Zero)
                {
                    cg_value_pair_t pair = (cg_value_pair_t)Marshal.PtrToStructure(hint, typeof(cg_value_pair_t));

                    String hintKey = Marshal.PtrToStringAnsi(pair.key);
                    String hintValue = pair.value == IntPtr.Zero ? null : Marshal.PtrToStringAnsi(pair.value);
                    Hints[hintKey] = hintValue;
                    hint = pair.next;
                }
            }

            // Sized from num_fields and filled in list order, with the same length rule as the
            // index field array.
            Fields = new FieldDesc[desc.num_fields];
            {
                IntPtr field = desc.fields;
                int index = 0;
                while(field != IntPtr.Zero)
                {
                    cg_field_desc_t cur = (cg_field_desc_t) Marshal.PtrToStructure(field, typeof (cg_field_desc_t));

                    Fields[index] = new FieldDesc(cur);
                    // Dictionary.Add throws ArgumentException if two fields in one message share a
                    // name, which aborts construction of the whole scheme.
                    _fieldByName.Add(Fields[index].Name, Fields[index]);

                    field = cur.next;
                    index++;
                }
            }

            // Indices are read after fields but parsed independently; each IndexDesc rebuilds its
            // own FieldDesc objects rather than reusing the ones in Fields.
            Indices = new IndexDesc[desc.num_indices];
            {
                IntPtr idx = desc.indices;
                int index = 0;
                while(idx != IntPtr.Zero)
                {
                    cg_index_desc_t cur = (cg_index_desc_t) Marshal.PtrToStructure(idx, typeof (cg_index_desc_t));

                    Indices[index] = new IndexDesc(cur);

                    idx = cur.next;
                    index++;
                }
            }

        }

        /// <summary>
        /// Message Id
        /// </summary>
        public UInt32 Id { get; internal set; }
        
        /// <summary>
        /// Message Name
        /// </summary>
        public String Name { get; internal set; }
        /// <summary>
        /// Message Description
        /// </summary>
        public String Desc { get; internal set; }
        
        /// <summary>
        /// Message full size
        /// </summary>
        public UInt64 Size { get; internal set; }
        
        /// <summary>
        /// Message align size
        /// </summary>
        public UInt64 Align { get; internal set; }
        
        /// <summary>
        /// Message Hints
        /// </summary>
        public Hashtable Hints { get; internal set; }
        
        public FieldDesc[] Fields { get; internal set; }

        public Dictionary<String, FieldDesc> Field { get { return _fieldByName; } }

        public IndexDesc[] Indices { get; internal set; }
    }

    /// <summary>
    /// Scheme Description
    /// </summary>
    public class SchemeDesc: IDisposable
    {

        [DllImport(CGate.CGDLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern UInt32 cg_scheme_new(String url, ref IntPtr desc);

        [DllImport(CGate.CGDLL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern UInt32 cg_scheme_destroy(IntPtr desc);

        /// <summary>
        /// Creates a native scheme from the given URL. A non-zero error, or a zero handle with no
        /// error, throws CGateException. The returned object owns the handle, so the caller must
        /// Dispose it to free the native scheme.
        /// </summary>
        public static SchemeDesc SchemeFromUrl(String url)
        {
            IntPtr schemeHandle = IntPtr.Zero;
            UInt32 err = cg_scheme_new(url, ref schemeHandle);
            if(err != 0 || schemeHandle == IntPtr.Zero) throw new CGateException(err, String.Format("Failed to create scheme from: {0}", url));

            try {
                return new SchemeDesc((cg_scheme_desc_t) Marshal.PtrToStructure(schemeHandle, typeof (cg_scheme_desc_t)), schemeHandle, true);
            }
            catch {
                // No wrapper owns the native scheme when its constructor throws, so it is destroyed
                // here.
                cg_scheme_destroy(schemeHandle);
                throw;
            }
        }

        /// <summary>
        /// Passed to messages through SchemeHandle(); Message.ToString hands it to cg_msg_dump to
        /// render field data.
        /// </summary>
        internal IntPtr _schemeHandle = IntPtr.Zero;

        Dictionary<String, MessageDesc> _messageByName = new Dictionary<string, MessageDesc>();
        Dictionary<UInt32, MessageDesc> _messageById = new Dictionary<UInt32, MessageDesc>();

        /// <summary>
        /// True only for schemes built by SchemeFromUrl. It decides whether Dispose may destroy the
        /// native scheme.
        /// </summary>
        internal bool _schemeOwner;

        /// <summary>
        /// Messages are stored in native list order, which DataMessage and StreamDataMessage rely
        /// on when they index Messages by msg_index.
        /// </summary>
        internal SchemeDesc(cg_scheme_desc_t desc, IntPtr schemeHandle, bool schemeOwner)
        {
            _schemeHandle = schemeHandle;
            _schemeOwner = schemeOwner;

            Hints = new Hashtable();
            {
                IntPtr hint = desc.hints;
                while(hint != IntPtr.Zero)
                {
                    cg_value_pair_t pair = (cg_value_pair_t)Marshal.PtrToStructure(hint, typeof(cg_value_pair_t));

                    String hintKey = Marshal.PtrToStringAnsi(pair.key);
                    String hintValue = pair.value == IntPtr.Zero ? null : Marshal.PtrToStringAnsi(pair.value);
                    Hints[hintKey] = hintValue;
                    hint = pair.next;
                }
            }

            Messages = new MessageDesc[desc.num_messages];
            {
                IntPtr message = desc.messages;
                int index = 0;
                while(message != IntPtr.Zero)
                {
                    cg_message_desc_t msg = (cg_message_desc_t) Marshal.PtrToStructure(message, typeof (cg_message_desc_t));

                    Messages[index] = new MessageDesc(msg);
                    // Message names must be unique because Add throws on a duplicate. A message
                    // with Id 0 is left out of MessageById, so only non-zero ids can be looked up,
                    // and a repeated non-zero id throws.
                    _messageByName.Add(Messages[index].Name, Messages[index]);
                    if (Messages[index].Id != 0)
                    {
                        _messageById.Add(Messages[index].Id, Messages[index]);    
                    }

                    message = msg.next;
                    index++;
                }
            }
        }

        internal IntPtr SchemeHandle()
        {
            return _schemeHandle;
        }

        /// <summary>
        /// Returns without effect for non-owning wrappers such as the one from Publisher.Scheme.
        /// The handle is zeroed after destruction, so a second call does nothing. The managed
        /// descriptions stay readable afterwards because they hold copies.
        /// </summary>
        public void Dispose()
        {
            if(_schemeHandle == IntPtr.Zero || !_schemeOwner) return;
            cg_scheme_destroy(_schemeHandle);
            _schemeHandle = IntPtr.Zero;
        }

        public MessageDesc[] Messages { get; internal set; }

        public Hashtable Hints { get; internal set; }

        /// <summary>
        /// Lookup by message name, sharing instances with Messages; indexing with a missing name
        /// throws KeyNotFoundException.
        /// </summary>
        public Dictionary<String, MessageDesc> Message { get { return _messageByName; } }

        /// <summary>
        /// Lookup by non-zero message id only; messages with Id 0 are reachable through Messages or
        /// by name.
        /// </summary>
        public Dictionary<UInt32, MessageDesc> MessageById { get { return _messageById; } }
    }
}
