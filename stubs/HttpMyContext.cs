// 替身：宿主框架 NormeLor.Frame.Core 的 HttpMyContext，只含插件调用的成员。
using Microsoft.AspNetCore.Http;

namespace NormeLor.Frame.Core
{
    public static class HttpMyContext
    {
        /// <summary>
        /// 宿主启动时指向 IHttpContextAccessor
        /// </summary>
        public static IHttpContextAccessor Accessor { get; set; }

        /// <summary>
        /// 当前请求的远程地址，请求之外为空
        /// </summary>
        public static string GetIp()
        {
            return Accessor?.HttpContext?.Connection.RemoteIpAddress?.ToString() ?? "";
        }
    }
}
