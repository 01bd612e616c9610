using System.Security.Claims;

namespace NormeLor.Service.Plugin.Jwt.DTO
{
    /// <summary>
    /// Loaded from config/Jwt.json by JwtService, and these defaults apply when that file cannot be
    /// read. ExpiresMinute sets both the JWT lifetime and the lifetime of the Redis check entry.
    /// </summary>
    public class JwtConfig
    {
        /// <summary>
        /// 是否新增数据库
        /// </summary>
        public bool InsertDatabase { get; set; } = true;
        /// <summary>
        /// 存储的Redis DB ，可以是列表形式保存
        /// </summary>
        public string RedisDatabaseName { get; set; } = "LogJwt";
        /// <summary>
        /// 登陆存储的Key，可以自定义
        /// </summary>
        public string RedisLoginJwtKey { get; set; } = "JwtInfo";
        /// <summary>
        /// 登陆信息存储的Key，可以自定义
        /// </summary>
        public string RedisCheckJwtKey { get; set; } = "JwtInfoCheck";
        /// <summary>
        /// Jwt加密Key
        /// </summary>
        public string SecurityKey { get; set; } = string.Empty;
        /// <summary>
        /// 设置分钟数有效期数
        /// </summary>
        public int ExpiresMinute { get; set; } = 300;
        /// <summary>
        /// 开启redis校验
        /// </summary>
        public bool IsRedisCheck { get; set; } = true;
    }
}
