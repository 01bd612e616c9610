/*
 * Signs and verifies HMAC-SHA256 JWTs with the SecurityKey from config/Jwt.json, read once per
 * instance in the constructor. Tokens can be built by hand from header and payload dictionaries,
 * or through JwtSecurityTokenHandler from claims. Both ways sign "header.payload" with the ASCII
 * bytes of the key, which is what ValidateAsync recomputes. Validation checks the shape, then the
 * signature, then the nbf/exp window. It then either hands the payload to a caller's check or
 * fills the identity from the payload directly.
 */
using Microsoft.Extensions.Logging;
using NormeLor.Frame.Core.Common.Extensions;
using NormeLor.Frame.Core.Common.Helper;
using NormeLor.Frame.Core.Services;
using NormeLor.Service.Plugin.Caches;
using NormeLor.Service.Plugin.Jwt.DTO;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.Jwt.Implementation
{
    /// <summary>
    /// Jwt服务 ，存放内存
    /// </summary>
    public class JwtService : ServiceBase, IJwtService
    {

        private readonly JwtConfig Config;
        private readonly IGeneralCacheServer generalCacheServer;
        /// <summary>
        /// Error codes ValidateAsync returns by position: 0 for empty input, 1 for a wrong segment
        /// count, 2 for a bad signature or an empty key, 3 for a time outside the nbf/exp window.
        /// </summary>
        private readonly IList<string> Code = new List<string> { "50100", "50101", "50102", "50103", "50109" };
        private readonly ILogger _logger;
        public JwtService(ILoggerFactory loggerFactory, IGeneralCacheServer _generalCacheServer)
        {
            Config = ReadConfig();
            generalCacheServer = _generalCacheServer;
            _logger = loggerFactory.CreateLogger<JwtService>();
        }
        /// <summary>
        /// 生成Token
        /// </summary>
        /// <param name="payLoad"></param>
        /// <param name="header"></param>
        /// <returns></returns>
        public string CreateToken(Dictionary<string, object> payLoad, Dictionary<string, object> header = null)
        {
            if (header == null)
            {
                header = new Dictionary<string, object>(new List<KeyValuePair<string, object>>
                {
                    new KeyValuePair<string, object>("alg", "HS256"),
                    new KeyValuePair<string, object>("typ", "JWT")
                });
            }

            // nbf and exp are written into the caller's dictionary, so a reused payload carries
            // the values from its last call; exp is ExpiresMinute after now, for example 300
            // minutes is 18000 seconds later.
            var now = DateTime.UtcNow;
            payLoad["nbf"] = ToUnixEpochDate(now);
            payLoad["exp"] = ToUnixEpochDate(now.AddMinutes(Config.ExpiresMinute));
            var encodedHeader = Microsoft.IdentityModel.Tokens.Base64UrlEncoder.Encode(StringHelper.Serialize(header));
            var encodedPayload = Microsoft.IdentityModel.Tokens.Base64UrlEncoder.Encode(StringHelper.Serialize(payLoad));
            using var hs256 = new HMACSHA256(Encoding.ASCII.GetBytes(Config.SecurityKey));
            // The signature covers the exact Base64Url text of the header and payload joined by a
            // dot, matching what ValidateAsync recomputes from parts[0] and parts[1].
            var signature = Microsoft.IdentityModel.Tokens.Base64UrlEncoder.Encode(hs256.ComputeHash(Encoding.UTF8.GetBytes(encodedHeader + '.' + encodedPayload)));
            return $"{encodedHeader}.{encodedPayload}.{signature}";
        }
        /// <summary>
        /// 使用JwtSecurityTokenHandler生成token
        /// </summary>
        public string CreateTokenByHandler(Dictionary<string, object> payLoad)
        {
            var now = DateTime.UtcNow;
            var claims = new List<Claim>(); //微软jwt使用Claims存储数据，可以随意更改存储方案就不使用了。但是需要更改验证方式。
            foreach (var key in payLoad.Keys)
            {
                // Every value becomes a string claim, so userid is read back as text and converted
                // in CheckUserTokenAsync or ValidateAsync.
                var claim = new Claim(key, payLoad[key]?.ToString());
                claims.Add(claim);
            }
            // The handler adds nbf and exp as numeric Unix seconds, which the window check in
            // ValidateAsync relies on.
            var token = new JwtSecurityToken(
                claims: claims,
                notBefore: now,
                expires: now.Add(TimeSpan.FromMinutes(Config.ExpiresMinute)),
                signingCredentials: new Microsoft.IdentityModel.Tokens.SigningCredentials(new Microsoft.IdentityModel.Tokens.SymmetricSecurityKey(Encoding.ASCII.GetBytes(Config.SecurityKey)), Microsoft.IdentityModel.Tokens.SecurityAlgorithms.HmacSha256));
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        public async Task<JwtIdentity> ValidateAsync(string encodeJwt, Func<Dictionary<string, object>, Task<JwtIdentity>> validatePayLoad)
        {
            var jwtIdentity = new JwtIdentity();

            if (string.IsNullOrEmpty(encodeJwt))
            {
                jwtIdentity.Code = Code[0];
                jwtIdentity.Msg = "encodeJwt NUll";
                return jwtIdentity;
            }

            var isValid = true;

            string[] parts = encodeJwt.Split('.');

            if (parts == null || parts.Length != 3)
            {
                jwtIdentity.Code = Code[1];
                jwtIdentity.Msg = "encodeJwt 位数不对";
                return jwtIdentity;
            }

            var header = StringHelper.Deserialize<Dictionary<string, object>>(Microsoft.IdentityModel.Tokens.Base64UrlEncoder.Decode(parts[0]));
            var payLoad = StringHelper.Deserialize<Dictionary<string, object>>(Microsoft.IdentityModel.Tokens.Base64UrlEncoder.Decode(parts[1]));
            using var hs256 = new HMACSHA256(Encoding.ASCII.GetBytes(Config.SecurityKey));
            // The signature check runs before nbf, exp or any user field is read, and an empty
            // SecurityKey fails every token.
            isValid = isValid && !string.IsNullOrEmpty(Config.SecurityKey) && string.Equals(parts[2], Microsoft.IdentityModel.Tokens.Base64UrlEncoder.Encode(hs256.ComputeHash(Encoding.UTF8.GetBytes(parts[0] + '.' + parts[1]))));
            if (!isValid)
            {
                jwtIdentity.Code = Code[2];
                jwtIdentity.Msg = "encodeJwt 签名不正确直接返回";
                return jwtIdentity;
            }
            //验证是否在有效期内
            var now_ticks = ToUnixEpochDate(DateTime.UtcNow);
            // The window is inclusive at nbf and exclusive at exp: with nbf 1000 and exp 19000,
            // now 18999 passes and 19000 fails; a missing nbf or exp key throws.
            isValid = isValid && (now_ticks >= long.Parse(payLoad["nbf"].ToString()) && now_ticks < long.Parse(payLoad["exp"].ToString()));
            if (!isValid)
            {
                jwtIdentity.Code = Code[3];
                jwtIdentity.Msg = $"nbf:{payLoad["nbf"]}-exp:{payLoad["exp"]}-now:{now_ticks}";
                return jwtIdentity;
            }
            // A callback fully decides the result, including Success; without one, a token that
            // passed the signature and lifetime checks succeeds.
            if (validatePayLoad != null)
            {
                jwtIdentity = await validatePayLoad(payLoad);
            }
            else
            {
                jwtIdentity.UserId = payLoad["userid"].To(0);
                jwtIdentity.UserName = payLoad["username"].ToString();
                jwtIdentity.Success = isValid;
            }

            return jwtIdentity;
        }

        /// <summary>
        /// Whole seconds since 1970-01-01 UTC, rounded; a Local or Unspecified DateTime is
        /// converted as local time first, for example 1970-01-01 00:01:30 UTC gives 90.
        /// </summary>
        private long ToUnixEpochDate(DateTime date)
        {
            return (long)Math.Round((date.ToUniversalTime() - new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero)).TotalSeconds);
        }

        /// <summary>
        /// Decodes the payload without checking the signature or lifetime, and assumes at least two
        /// dot-separated parts.
        /// </summary>
        public Dictionary<string, object> GetPayLoad(string encodeJwt)
        {
            string[] parts = encodeJwt.Split('.');
            return StringHelper.Deserialize<Dictionary<string, object>>(Microsoft.IdentityModel.Tokens.Base64UrlEncoder.Decode(parts[1]));
        }

        public JwtConfig GetConfig()
        {
            return Config;
        }

        ///<summary>
        /// 读取Config配置
        ///</summary>
        private JwtConfig ReadConfig()
        {
            // A relative path, so it resolves against the process's current directory; if reading
            // throws, the defaults from new JwtConfig() stand, including a 300-minute lifetime and
            // an empty SecurityKey that makes ValidateAsync fail every token.
            var filePath = "config/Jwt.json";
            var _configHelper = new ConfigHelper();
            var _config = new JwtConfig();
            try
            {
                _config = _configHelper.Reader<JwtConfig>(filePath);
            }
            catch (Exception)
            {
            }
            return _config;
        }
    }
}
