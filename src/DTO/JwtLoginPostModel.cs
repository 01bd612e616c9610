/*
 * Record of one login that JwtLoginService builds and appends to the Redis list named by
 * RedisDatabaseName; UserInfoCode is filled with the user name, and FailureTime is CreatTime plus
 * ExpiresMinute.
 */
using System;
using System.ComponentModel;

namespace NormeLor.Service.Plugin.Jwt.DTO
{
    public class JwtLoginPostModel
    {
        /// <summary>
        /// 用户表ID
        /// </summary>
        [Description("用户表ID")]
        public int UserInfoId { get; set; }


        /// <summary>
        /// 创建时间
        /// </summary>
        [Description("创建时间")]
        public DateTime CreatTime { get; set; }
        /// <summary>
        /// 失效时间
        /// </summary>
        [Description("失效时间")]
        public DateTime FailureTime { get; set; }
        /// <summary>
        /// 刷新时间
        /// </summary>
        [Description("刷新时间")]
        public DateTime RefreshTime { get; set; }
        /// <summary>
        /// CreatJwtLoginPostModel never sets this, so stored records keep the empty default.
        /// </summary>
        [Description("来源")]
        public string Source { get; set; } = string.Empty;


        /// <summary>
        /// 用户表ID
        /// </summary>
        [Description("用户表ID")]
        public string UserInfoCode { get; set; } = string.Empty;

        /// <summary>
        /// 用户IP地址
        /// </summary>
        [Description("用户IP地址")]
        public string Ip { get; set; } = string.Empty;

        /// <summary>
        /// Holds the MD5-derived inner token that is also embedded in the JWT, not the signed JWT
        /// string itself.
        /// </summary>
        [Description("Token")]
        public string Token { get; set; } = string.Empty;

        /// <summary>
        /// 权限
        /// </summary>
        [Description("权限")]
        public string Permission { get; set; } = string.Empty;

    }
}
