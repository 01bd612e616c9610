/*
 * Carries one login outcome: Success, Code and Msg report the result or the reason it failed,
 * UserId and UserName name the user, and Token holds the per-login inner token.
 */
using System.Security.Claims;

namespace NormeLor.Service.Plugin.Jwt.DTO
{
    public class JwtIdentity
    {
        public bool Success { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; } = string.Empty;
        //具体的Code，一般用用错误编号列出来
        public string Code { get; set; } = string.Empty;
        /// <summary>
        /// 登陆授权Token
        /// </summary>
        public string Token { get; set; } = string.Empty;
        public string Msg { get; set; } = string.Empty;

    }
}
