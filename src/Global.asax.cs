/*
 * Starts the application by loading log4net settings from XML configuration before passing the Web
 * API configuration to WebApiConfig.Register, so logging is ready before any request. On each
 * request it rewrites extensionless admin paths to the single-page app's entry file.
 */
using System;
using System.Web;
using System.Web.Http;
using CncWebApi.App_Start;

namespace CncWebApi
{
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            // 初始化 Log4net
            log4net.Config.XmlConfigurator.Configure();

            GlobalConfiguration.Configure(WebApiConfig.Register);
        }

        /// <summary>
        /// SPA History 模式路由重写：/admin 开头且没有文件扩展名的请求，
        /// 如果对应文件不存在且 /admin/index.html 存在，则重写到 /admin/index.html，由前端路由处理。
        /// </summary>
        protected void Application_BeginRequest(object sender, System.EventArgs e)
        {
            var path = Request.Url.AbsolutePath;
            if (path.StartsWith("/admin/", StringComparison.OrdinalIgnoreCase)
                || path.Equals("/admin", StringComparison.OrdinalIgnoreCase))
            {
                // 有扩展名的请求是真实静态资源（JS/CSS/图片等），跳过
                if (string.IsNullOrEmpty(System.IO.Path.GetExtension(path)))
                {
                    var filePath = Server.MapPath(path);
                    // File.Exists is false for directories, so both /admin itself and deep links
                    // such as /admin/machine/12 are rewritten when index.html is present.
                    if (!System.IO.File.Exists(filePath) && System.IO.File.Exists(Server.MapPath("/admin/index.html")))
                    {
                        Context.RewritePath("/admin/index.html");
                    }
                }
            }
        }
    }
}
