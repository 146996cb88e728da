using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ru.torreren.cgate
{
    /// <summary>
    /// Name of the native library and the calls that no single class owns.
    /// </summary>
    public static class CGate
    {
        public const String CGDLL = "cgate64";

        [DllImport(CGDLL, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 cg_log_debugstr(String str);

        [DllImport(CGDLL, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr cg_err_getstr(UInt32 errCode);

        /// <summary>
        /// Code page 1251, read by messages, values and the P2 type codecs. On runtimes other than
        /// .NET Framework it exists only once CodePagesEncodingProvider is registered, so this
        /// registers it first.
        /// </summary>
        internal static readonly Encoding Encoding1251 = GetEncoding1251();

        private static Encoding GetEncoding1251()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            return Encoding.GetEncoding(1251);
        }

        /// <summary>
        /// Write a line to the native debug log
        /// </summary>
        /// <param name="str">Text of the line</param>
        public static void LogDebug(String str)
        {
            cg_log_debugstr(str);
        }

        /// <summary>
        /// Text of a native error code
        /// </summary>
        /// <param name="code">Error code</param>
        /// <returns>Description of the error</returns>
        public static String GetErrorDesc(ErrorCode code)
        {
            return Marshal.PtrToStringAnsi(cg_err_getstr((UInt32)code));
        }
    }
}
