using System;
using System.Runtime.InteropServices;

namespace ru.torreren.cgate
{
    /// <summary>
    /// Wraps one native connection handle, which publishers are created over.
    /// </summary>
    public class Connection
    {
        private IntPtr _handle = IntPtr.Zero;

        [DllImport(CGate.CGDLL, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 cg_conn_new(String settings, ref IntPtr phandle);

        /// <summary>
        /// Create connection
        /// </summary>
        /// <param name="settings">Connection settings</param>
        /// <exception cref="CGateException"/>
        public Connection(String settings)
        {
            UInt32 err = cg_conn_new(settings, ref _handle);
            if(err != 0) throw new CGateException(err, "Failed to create connection");
        }

        internal IntPtr Handle { get { return _handle; } }
    }
}
