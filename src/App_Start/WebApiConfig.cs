/*
 * Sets up the Web API pipeline: a custom dependency resolver, CORS open to any origin, header and
 * method, attribute routes and a global exception filter. Responses are JSON only, with camelCase
 * names and null properties left out.
 */
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using CncWebApi.Infrastructure;
using CncWebApi.Filters;

namespace CncWebApi.App_Start
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // 设置自定义依赖解析器
            config.DependencyResolver = new CncWebApi.Infrastructure.ServiceResolver();

            // 启用CORS
            config.EnableCors(new System.Web.Http.Cors.EnableCorsAttribute("*", "*", "*"));

            // 启用Attribute路由
            config.MapHttpAttributeRoutes();

            // 注册全局异常过滤器
            config.Filters.Add(new GlobalExceptionFilter());

            // JSON序列化设置：驼峰命名、忽略null值
            config.Formatters.JsonFormatter.SerializerSettings.ContractResolver =
                new CamelCasePropertyNamesContractResolver();
            config.Formatters.JsonFormatter.SerializerSettings.NullValueHandling = NullValueHandling.Ignore;
            // This fixed pattern has no offset or fractional seconds and replaces Json.NET's
            // default ISO 8601 output, so clients must parse exactly this shape.
            config.Formatters.JsonFormatter.SerializerSettings.DateFormatString = "yyyy-MM-dd HH:mm:ss";

            // 移除XML格式化器，只使用JSON
            config.Formatters.Remove(config.Formatters.XmlFormatter);
        }
    }
}
