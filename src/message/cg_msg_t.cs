/*
 * Declares managed mirrors of native message structures and the codes that tag them. cg_msg_t
 * holds four leading fields: type, data_size, data and owner_id. cg_msg_data_t and
 * cg_msg_streamdata_t begin with those same four fields in the same order, then add their own. The
 * enum supplies the values compared against type.
 */
using System;
using System.Runtime.InteropServices;

namespace ru.torreren.cgate.message
{
	// msg types
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	struct cg_data_cleardeleted_t
	{
		public uint table_idx;
		/// <summary>
		/// Pack = 4 puts table_rev at offset 4, right after table_idx, and flags at 12, for 16
		/// bytes in all; default packing would move table_rev to offset 8, giving 24.
		/// </summary>
		public long table_rev;
		public uint flags;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	struct cg_data_lifenum_t
	{
		public uint life_number;
		public uint flags;
	}
}

namespace ru.torreren.cgate.message
{
	struct cg_msg_streamdata_t
	{
		public uint type;
		public ulong data_size;
		//void, but IntPtr only
		public IntPtr data;
		public long owner_id;
		public ulong msg_index;
		public uint msg_id;
		public IntPtr msg_name;
		public long rev;
		public ulong num_nulls;
		public IntPtr nulls;
		public ulong user_id;
	};

	/// <summary>
	/// Shares cg_msg_t's four-field prefix.
	/// </summary>
	struct cg_msg_data_t
	{
		public uint type;
		public ulong data_size;
		//void, but IntPtr only
		public IntPtr data;
		public long owner_id;
		public ulong msg_index;
		public uint msg_id;
		public IntPtr msg_name;
		public ulong user_id;
		public IntPtr addr;
	};

	struct cg_msg_t
	{
		public uint type;
		public ulong data_size;
		//void, but IntPtr only
		public IntPtr data;
		public long owner_id;
	}
}

namespace ru.torreren.cgate.message
{
	/// <summary>
	/// Native message type codes; the numbers are those of MessageType.
	/// </summary>
	enum cg_msg_type : uint
	{
		CG_MSG_OPEN = 0x0100,
		CG_MSG_CLOSE = 0x0101,
		CG_MSG_TIME = 0x0102,
		CG_MSG_DATA = 0x0110,
		CG_MSG_STREAM_DATA = 0x0120,
		CG_MSG_TNBEGIN = 0x0200,
		CG_MSG_TNCOMMIT = 0x0210,
		CG_MSG_P2MQ_TIMEOUT = 0x1001,
		CG_MSG_P2REPL_LIFENUM = 0x1110,
		CG_MSG_P2REPL_CLEARDELETED = 0x1111,
		CG_MSG_P2REPL_ONLINE = 0x1112,
		CG_MSG_P2REPL_REPLSTATE = 0x1115
	}
}
