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
		/// Pack = 4 places this long at offset 4 with no padding before it, giving a 16-byte
		/// struct; the native layout must agree.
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
	/// <summary>
	/// Field order is the native layout, so do not reorder or insert fields.
	/// </summary>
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

	/// <summary>
	/// These are the leading fields of the other message structs, so type can be read here before
	/// picking the full layout.
	/// </summary>
	struct cg_msg_t
	{
		public uint type;
		public ulong data_size;
		//void, but IntPtr only
		public IntPtr data;
		public long owner_id;
	}
}
