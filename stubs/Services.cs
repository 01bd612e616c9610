// 替身：宿主框架 NormeLor.Frame.Core.Services 的 ServiceBase 与 CookiesServer，只含插件调用的成员。
using NormeLor.Frame.Core.Common.Extensions;

namespace NormeLor.Frame.Core.Services
{
    /// <summary>
    /// The cookie helpers work through HttpMyContext.Accessor, which must be set before any
    /// request.
    /// </summary>
    public abstract class ServiceBase
    {
    }

    /// <summary>
    /// 当前请求与响应的 Cookie
    /// </summary>
    public static class CookiesServer
    {
        public static T Get<T>(string name)
        {
            return HttpMyContext.Accessor.HttpContext.Request.Cookies[name].To(default(T));
        }

        public static void Set(string name, string value)
        {
            HttpMyContext.Accessor.HttpContext.Response.Cookies.Append(name, value);
        }

        public static void Remove(string name)
        {
            HttpMyContext.Accessor.HttpContext.Response.Cookies.Delete(name);
        }
    }
}
