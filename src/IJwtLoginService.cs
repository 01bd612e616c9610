using NormeLor.Frame.Core.Common.Model;
using NormeLor.Service.Plugin.Jwt.DTO;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.Jwt
{
    /// <summary>
    /// Jwt服务 ，存放内存
    /// </summary>
    public interface IJwtLoginService
    {
        /// <summary>
        /// 生成一个授权信息
        /// </summary>
        /// <param name="jwtIdentity"></param>
        /// <returns></returns>
        Task<string> CreatLoginJwtAsync(JwtIdentity jwtIdentity);


        /// <summary>
        /// 刷新token
        /// </summary>
        /// <param name="jwtIdentity"></param>
        /// <returns></returns>
        Task<string> RefreshLoginJwtAsync(JwtIdentity jwtIdentity);


        /// <summary>
        /// 退出登陆
        /// </summary>
        /// <param name="UserId"></param>
        /// <param name="UserName"></param>
        /// <returns></returns>
        Task OutLoginJwtAsync(int UserId, string UserName);

        /// <summary>
        /// 重新登录
        /// </summary>
        /// <param name="jwtIdentity"></param>
        /// <returns></returns>
        Task<ResultBaseModel> ResettingLoginJwtAsync(JwtIdentity jwtIdentity);

        /// <summary>
        /// 检测登陆信息
        /// </summary>
        /// <param name="encodeJwt"></param>
        /// <returns></returns>
        Task<JwtIdentity> LoginValidateAsync(string encodeJwt);



        /// <summary>
        /// Returns the login log list only when InsertDatabase is on, and an empty list otherwise.
        /// Every login, refresh and reset appends one entry, because each of them caches a new
        /// inner token.
        /// </summary>
        Task<IList<JwtLoginPostModel>> JwtLoginRedisListAsync();
    }
}
