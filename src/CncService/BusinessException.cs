using System;

namespace CncService
{
    /// <summary>
    /// A rule the request broke; GlobalExceptionFilter answers it as HTTP 200 with its own code.
    /// 40000 bad request, 40001 bad credentials, 40002 not found, 40003 in use, 40004 duplicate.
    /// </summary>
    public class BusinessException : Exception
    {
        public int Code { get; }

        public BusinessException(int code, string message) : base(message)
        {
            Code = code;
        }
    }
}
