/*
 * Contract for issuing HMAC-SHA256 signed tokens, verifying them with an optional caller-supplied
 * payload check, reading a payload without verification, and exposing the loaded JwtConfig that
 * JwtLoginService takes its switches and keys from.
 */
using NormeLor.Service.Plugin.Jwt.DTO;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.Jwt
{
    public interface IJwtService
    {
        /// <summary>
        /// 生成Token
        /// </summary>
        /// <param name="payLoad"></param>
        /// <param name="header"></param>
        /// <returns></returns>
        string CreateToken(Dictionary<string, object> payLoad, Dictionary<string, object> header = null);

        /// <summary>
        /// 使用JwtSecurityTokenHandler生成token
        /// </summary>
        string CreateTokenByHandler(Dictionary<string, object> payLoad);

        /// <summary>
        /// 验证Token
        /// </summary>
        Task<JwtIdentity> ValidateAsync(string encodeJwt, Func<Dictionary<string, object>, Task<JwtIdentity>> validatePayLoad);


        /// <summary>
        /// 获取Token的信息
        /// </summary>
        /// <param name="encodeJwt"></param>
        /// <returns></returns>
        Dictionary<string, object> GetPayLoad(string encodeJwt);

        /// <summary>
        /// Returns the same configuration used for signing and expiry, so callers see the
        /// SecurityKey and ExpiresMinute values that tokens are actually built with.
        /// </summary>
        JwtConfig GetConfig();
    }
}
