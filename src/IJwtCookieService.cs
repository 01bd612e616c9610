/*
 * Cookie-level login contract: an empty cookie name selects the implementation's default cookie,
 * and the reset call works without touching any cookie.
 */
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Service.Plugin.Jwt.DTO;
using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.Jwt
{
    public interface IJwtCookieService
    {

        Task<JwtIdentity> AccountUseridAsync(string cookiename = "");
        Task<ResultBaseModel> UserLoginAsync(JwtIdentity jwtIdentity, string cookiename = "");
        Task<ResultBaseModel> ResettinUserLoginAsync(JwtIdentity jwtIdentity);
        void UserOut(string cookiename = "");
    }
}
