using System;

namespace ru.torreren.cgate
{
    /// <summary>
    /// Failure of a native call or of a conversion, with its error code.
    /// </summary>
    public class CGateException: Exception
    {
        public CGateException(UInt32 errCode, String message) : base(message)
        {
            ErrCode = (ErrorCode)errCode;
        }

        /// <summary>
        /// Error code of the failure
        /// </summary>
        public ErrorCode ErrCode { get; }
    }
}
