// 替身：缓存插件 NormeLor.Service.Plugin.Caches 的接口与实现，只含插件调用的成员；Redis 部分用 StackExchange.Redis 连接真实的 redis-server。
using Microsoft.Extensions.Configuration;
using NormeLor.Frame.Core.Common.Helper;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.Caches
{
    /// <summary>
    /// Keeps JSON values in one Redis database opened in the constructor. The minute-expiring
    /// entries are plain string keys named key:field with a TTL. ListGetAsync reads the range 0 to
    /// count-1, so a null or zero count returns the whole list.
    /// </summary>
    public interface IGeneralCacheServer
    {
    }

    /// <summary>
    /// 通用缓存，插件只注入不调用
    /// </summary>
    public class GeneralCacheServer : IGeneralCacheServer
    {
    }

    public interface IRedisCachesService
    {
        Task HashMinutehAddAsync<T>(string key, string field, T value, int minutes);
        Task<T> HashMinutehGetAsync<T>(string key, string field, T defaultValue);
        Task HashMinutehRemoveAsync(string key, string field);
        Task<T> HashGetAsync<T>(string key, string field, T defaultValue);
        Task ListAddAsync<T>(string key, T item);
        Task<List<T>> ListGetAsync<T>(string key, int? count = null);
    }

    /// <summary>
    /// 连接取自配置项 Redis，默认 localhost:6379
    /// </summary>
    public class RedisCachesService : IRedisCachesService
    {
        private readonly IDatabase db;

        public RedisCachesService(IConfiguration configuration)
        {
            db = ConnectionMultiplexer.Connect(configuration["Redis"] ?? "localhost:6379").GetDatabase();
        }

        /// <summary>
        /// 按分钟过期的条目，存为键 key:field
        /// </summary>
        public async Task HashMinutehAddAsync<T>(string key, string field, T value, int minutes)
        {
            await db.StringSetAsync($"{key}:{field}", StringHelper.Serialize(value), TimeSpan.FromMinutes(minutes));
        }

        public async Task<T> HashMinutehGetAsync<T>(string key, string field, T defaultValue)
        {
            return Read(await db.StringGetAsync($"{key}:{field}"), defaultValue);
        }

        public async Task HashMinutehRemoveAsync(string key, string field)
        {
            await db.KeyDeleteAsync($"{key}:{field}");
        }

        public async Task<T> HashGetAsync<T>(string key, string field, T defaultValue)
        {
            return Read(await db.HashGetAsync(key, field), defaultValue);
        }

        public async Task ListAddAsync<T>(string key, T item)
        {
            await db.ListRightPushAsync(key, StringHelper.Serialize(item));
        }

        /// <summary>
        /// 列表的前 count 项，count 为空时取全部
        /// </summary>
        public async Task<List<T>> ListGetAsync<T>(string key, int? count = null)
        {
            return (await db.ListRangeAsync(key, 0, (count ?? 0) - 1)).Select(value => StringHelper.Deserialize<T>(value)).ToList();
        }

        private static T Read<T>(RedisValue value, T defaultValue)
        {
            return value.IsNullOrEmpty ? defaultValue : StringHelper.Deserialize<T>(value);
        }
    }
}
