/*
 * Turns exceptions escaping a Web API action into ApiResponse failures. A BusinessException keeps
 * its own code and message, is logged as a warning and is answered with HTTP 200. Any other
 * exception is logged as an error with the request URI and answered with HTTP 500, code 50001 and
 * a generic message, so its text is not sent to the client.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http.Filters;
using CncModels.Dto;
using CncService;
using log4net;

namespace CncWebApi.Filters
{
    public class GlobalExceptionFilter : ExceptionFilterAttribute
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(GlobalExceptionFilter));

        public override void OnException(HttpActionExecutedContext context)
        {
            if (context.Exception is BusinessException bizEx)
            {
                _log.Warn($"业务异常: [{bizEx.Code}] {bizEx.Message}");
                var bizResponse = ApiResponse<object>.Fail(bizEx.Code, bizEx.Message);
                context.Response = context.Request.CreateResponse(HttpStatusCode.OK, bizResponse);
            }
            else
            {
                var requestPath = context.Request?.RequestUri?.ToString();
                _log.Error("未处理异常: " + requestPath, context.Exception);
                var serverResponse = ApiResponse<object>.Fail(50001, "服务器内部错误，请稍后重试");
                context.Response = context.Request.CreateResponse(HttpStatusCode.InternalServerError, serverResponse);
            }
        }
    }
}
