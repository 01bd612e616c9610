/*
 * Issues and checks login JWTs that carry a random inner token, with Redis recording which inner
 * token is current. A login mints the inner token and embeds it, together with the user id and
 * name, in a JWT signed by IJwtService. Then, depending on IsRedisCheck and InsertDatabase, it
 * writes the inner token to a hash keyed "{UserId}-{UserName}" and appends a login record to a
 * list. Validation checks the signature and lifetime through IJwtService. When IsRedisCheck is on,
 * it also requires the JWT's inner token to equal the stored one. The config is taken once from
 * IJwtService at construction.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using NormeLor.Frame.Core;
using NormeLor.Frame.Core.AutoMapper;
using NormeLor.Frame.Core.Common.Extensions;
using NormeLor.Frame.Core.Common.Helper;
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Frame.Core.Services;
using NormeLor.Service.Plugin.Caches;
using NormeLor.Service.Plugin.Jwt.DTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.Jwt.Implementation
{
    /// <summary>
    /// Jwt服务 ，存放内存
    /// </summary>
    public class JwtLoginService : ServiceBase, IJwtLoginService
    {
        private readonly IMapper _mapper;
        private readonly JwtConfig Config;
        private readonly IJwtService jwtService;
        private readonly IRedisCachesService redisCachesService;
        /// <summary>
        /// Error codes returned by CheckUserTokenAsync, picked by position: index 0 for a
        /// non-positive user id, index 1 for a missing or mismatching stored token.
        /// </summary>
        private readonly IList<string> Code = new List<string> { "50200", "50201", "50202", "50203" };
        private readonly ILogger _logger;
        public JwtLoginService(ILoggerFactory loggerFactory, IJwtService _jwtService, IRedisCachesService _redisCachesService, IMapper mapper)
        {
            jwtService = _jwtService;
            Config = jwtService.GetConfig();
            redisCachesService = _redisCachesService;
            _logger = loggerFactory.CreateLogger<JwtLoginService>();
            _mapper = mapper;
        }
        /// <summary>
        /// 获取token
        /// </summary>
        /// <param name="jwtIdentity"></param>
        /// <returns></returns>
        public async Task<string> CreatLoginJwtAsync(JwtIdentity jwtIdentity)
        {
            // Writes the new inner token back into the caller's jwtIdentity, which CacheTokenAsync
            // below reads so that it stores the same value.
            var tokenResult = CreatToken(jwtIdentity);
            jwtIdentity.Token = tokenResult.Code;

            // These claim names are what CheckUserTokenAsync and ValidateAsync read back; renaming
            // one here breaks validation.
            var payLoad = new Dictionary<string, object>
            {
                { "userid", jwtIdentity.UserId.ToString() },
                { "username", jwtIdentity.UserName},
                { "Token", jwtIdentity.Token},
            };
            var result = jwtService.CreateTokenByHandler(payLoad);

            // Caching runs after signing; when IsRedisCheck is on, a JWT is accepted only while
            // its Token claim equals the value stored here.
            await CacheTokenAsync(jwtIdentity);
            return result;
        }
        public async Task<string> RefreshLoginJwtAsync(JwtIdentity jwtIdentity)
        {
            return await CreatLoginJwtAsync(jwtIdentity);
        }
        /// <summary>
        /// Writes a fresh inner token under the same user key without returning a JWT, so a JWT
        /// issued earlier carries an inner token that differs from the one just written; the result
        /// is always Success.
        /// </summary>
        public async Task<ResultBaseModel> ResettingLoginJwtAsync(JwtIdentity jwtIdentity)
        {
            var result = new ResultBaseModel { Success = true };
            var tokenResult = CreatToken(jwtIdentity);
            jwtIdentity.Token = tokenResult.Code;
            await CacheTokenAsync(jwtIdentity);
            return result;
        }
        public async Task OutLoginJwtAsync(int UserId, string UserName)
        {

            // With IsRedisCheck off nothing was stored, so logout has no effect and existing JWTs
            // stay valid until their exp.
            if (Config.IsRedisCheck)
            {
                await redisCachesService.HashMinutehRemoveAsync(Config.RedisCheckJwtKey, $"{UserId}-{UserName}");
            }

            return;
        }

        /// <summary>
        /// 缓存Token
        /// </summary>
        /// <param name="jwtIdentity"></param>
        /// <returns></returns>
        private async Task CacheTokenAsync(JwtIdentity jwtIdentity)
        {
            if (Config.InsertDatabase || Config.IsRedisCheck)
            {
                var tokenpost = CreatJwtLoginPostModel(jwtIdentity, out var Minutes);

                // The same "{UserId}-{UserName}" format is rebuilt in OutLoginJwtAsync,
                // ShowTokenAsync and CheckUserTokenAsync, so all of them must change together.
                var Key = $"{jwtIdentity.UserId}-{jwtIdentity.UserName}";

                if (Config.IsRedisCheck)
                {
                    //添加到redis里
                    await redisCachesService.HashMinutehAddAsync(Config.RedisCheckJwtKey, Key, tokenpost.Token, Minutes);
                }

                if (Config.InsertDatabase)
                {
                    await redisCachesService.ListAddAsync(Config.RedisDatabaseName, tokenpost);
                }
            }
        }

        ///<summary>
        /// 添加登陆信息
        ///</summary>
        ///<param name="jwtIdentity"></param>
        ///<returns></returns>
        private ResultBaseModel CreatToken(JwtIdentity jwtIdentity)
        {
            // The inner token is an MD5 of the user id, the current ticks and a five-character
            // random code, for example user 7 hashes "7_<ticks>_<5 random chars>", so two logins
            // by one user yield different tokens.
            var result = new ResultBaseModel { Success = true };
            ///一台服务端口，所有生成的Token是不一样的。
            result.Code = SafeSecurityHelper.Md5Encrypt($"{jwtIdentity.UserId}_{DateTime.Now.Ticks}_{StringHelper.GenerateRandomCode(5)}");
            return result;
        }

        private async Task<JwtLoginPostModel> ShowTokenAsync(JwtIdentity jwtIdentity)
        {
            return await redisCachesService.HashGetAsync<JwtLoginPostModel>(Config.RedisLoginJwtKey, $"{jwtIdentity.UserId}-{jwtIdentity.UserName}", new JwtLoginPostModel());
        }
        public async Task<JwtIdentity> LoginValidateAsync(string encodeJwt)
        {
            JwtIdentity jwtIdentity;
            // With IsRedisCheck on, the callback's JwtIdentity replaces the default one, so the
            // user id, the name and Success all come from CheckUserTokenAsync.
            if (Config.IsRedisCheck)
            {
                jwtIdentity = await jwtService.ValidateAsync(encodeJwt, CheckUserTokenAsync);
            }
            else
            {
                jwtIdentity = await jwtService.ValidateAsync(encodeJwt, null);
            }
            return jwtIdentity;
        }

        private async Task<JwtIdentity> CheckUserTokenAsync(Dictionary<string, object> payLoad)
        {
            // The payload must contain userid, and when that is positive also Token and username;
            // a missing key makes the dictionary indexer throw.
            var identity = new JwtIdentity { UserId = payLoad["userid"].To(0) };

            if (identity.UserId > 0)
            {
                var token = payLoad["Token"].ToString();
                identity.UserName = payLoad["username"].To("");

                var stoken = await redisCachesService.HashMinutehGetAsync<string>(Config.RedisCheckJwtKey, $"{identity.UserId}-{identity.UserName}","");
                // An empty stored value, after logout or with no prior login, fails even if the
                // claim is also empty; the message includes both tokens.
                if (stoken != token || string.IsNullOrEmpty(stoken))
                {
                    identity.Code = Code[1];
                    identity.Msg = token + "-" + stoken + " Token 移除";
                }
                else
                {
                    identity.Success = true;
                }
            }
            else
            {
                identity.Code = Code[0];
                identity.Msg = "UserId过期";
            }
            return identity;
        }

        /// <summary>
        /// Minutes is handed back separately so the same minute count reaches HashMinutehAddAsync
        /// and FailureTime; with the default 300, FailureTime lands five hours after CreatTime.
        /// </summary>
        private JwtLoginPostModel CreatJwtLoginPostModel(JwtIdentity jwtIdentity, out int Minutes)
        {
            //过期分钟数
            Minutes = Config.ExpiresMinute;
            var tokenpost = new JwtLoginPostModel
            {
                ///创建时间
                CreatTime = DateTime.Now,
                ///失效时间
                FailureTime = DateTime.Now.AddMinutes(Minutes),
                ///刷新时间
                RefreshTime = DateTime.Now,
                Token = jwtIdentity.Token,
                ///权限
                Permission = "ALL",
                UserInfoId = jwtIdentity.UserId,
                UserInfoCode = jwtIdentity.UserName,
                Ip = HttpMyContext.GetIp(),
            };

            return tokenpost;
        }

        /// <summary>
        /// Returns an empty list when InsertDatabase is off, since nothing was appended in that
        /// case.
        /// </summary>
        public async Task<IList<JwtLoginPostModel>> JwtLoginRedisListAsync()
        {
            var list = new List<JwtLoginPostModel>();
            if (Config.InsertDatabase)
            {
                list = (await redisCachesService.ListGetAsync<JwtLoginPostModel>(Config.RedisDatabaseName, null)).ToList();
            }

            return list;
        }
    }
}
