/*
 * Keeps a login JWT in a browser cookie on top of IJwtLoginService: login asks it for a token and
 * stores that token in the cookie, each request check reads the cookie back and validates it, and
 * logout blanks the cookie. An empty cookie name falls back to the Key field, so every call here
 * made without a name shares one cookie. Cache-side state is left to IJwtLoginService.
 */
using Microsoft.Extensions.Logging;
using NormeLor.Frame.Core.AutoMapper;
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Frame.Core.Services;
using NormeLor.Service.Plugin.Caches;
using NormeLor.Service.Plugin.Jwt.DTO;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.Jwt.Implementation
{
    /// <summary>
    /// Jwt服务 ，存放内存
    /// </summary>
    public class JwtCookieService : ServiceBase, IJwtCookieService
    {
        private readonly IGeneralCacheServer generalCacheServer;
        private readonly IJwtLoginService loginJwtService;
        private readonly ILogger _logger;
        private readonly string Key = "CwtToken";
        public JwtCookieService(ILoggerFactory loggerFactory, IJwtLoginService _loginJwtService, IGeneralCacheServer _generalCacheServer)
        {
            loginJwtService = _loginJwtService;
            generalCacheServer = _generalCacheServer;
            _logger = loggerFactory.CreateLogger<JwtService>();
        }

        /// <summary>
        /// With no cookie, returns a new JwtIdentity whose Success stays false; a cookie that fails
        /// validation is removed so the next request skips validation.
        /// </summary>
        public async Task<JwtIdentity> AccountUseridAsync(string cookiename = "")
        {
            if (string.IsNullOrEmpty(cookiename)) { cookiename = Key; }
            var jwtIdentity = new JwtIdentity();
            var cookieToken = CookiesServer.Get<string>(cookiename);
            if (!string.IsNullOrEmpty(cookieToken))
            {
                jwtIdentity = await loginJwtService.LoginValidateAsync(cookieToken);
                if (!jwtIdentity.Success)
                { CookiesServer.Remove(cookiename); }
            }
            return jwtIdentity;
        }
        /// <summary>
        /// If the service returns an empty token, no cookie is written and the result stays as
        /// constructed; on success, Id carries UserId and Code carries UserName.
        /// </summary>
        public async Task<ResultBaseModel> UserLoginAsync(JwtIdentity jwtIdentity, string cookiename = "")
        {
            var result = new ResultBaseModel();
            if (string.IsNullOrEmpty(cookiename)) { cookiename = Key; }
            var cookieToken = await loginJwtService.CreatLoginJwtAsync(jwtIdentity);
            if (!string.IsNullOrEmpty(cookieToken))
            {
                CookiesServer.Set(cookiename, cookieToken);
                result.Success = true;
                result.Id = jwtIdentity.UserId;
                result.Code = jwtIdentity.UserName;
            }
            return result;
        }
        public async Task<ResultBaseModel> ResettinUserLoginAsync(JwtIdentity jwtIdentity)
        {
            return await loginJwtService.ResettingLoginJwtAsync(jwtIdentity);
        }
        /// <summary>
        /// Only the cookie is cleared; the cached check entry stays until OutLoginJwtAsync removes
        /// it. The empty value left behind reads as no token in AccountUseridAsync.
        /// </summary>
        public void UserOut(string cookiename = "")
        {
            if (string.IsNullOrEmpty(cookiename)) { cookiename = Key; }
            CookiesServer.Remove(cookiename);
            CookiesServer.Set(cookiename, "");
        }
    }
}
