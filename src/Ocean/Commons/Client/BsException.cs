using System;
using Ocean.Commons.Defines;

namespace Ocean.Commons.Client
{
    /// <summary>A bridge service error; Message is the error code's name (resource key suffix).</summary>
    public class BsException : Exception
    {
        public BsErrorCode ErrorCode { get; }

        public BsException(BsErrorCode errorCode)
            : base(errorCode.ToString())
        {
            ErrorCode = errorCode;
        }
    }
}
