// 替身：宿主框架 NormeLor.Frame.Core.Common.Helper 的 StringHelper、SafeSecurityHelper 与 ConfigHelper，只含插件调用的成员。
using Newtonsoft.Json;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace NormeLor.Frame.Core.Common.Helper
{
    /// <summary>
    /// Wraps Json.NET, draws random alphanumeric codes from a cryptographic generator, gives MD5 as
    /// uppercase hex, and reads JSON files under the app directory.
    /// </summary>
    public static class StringHelper
    {
        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// 生成指定长度的随机字母数字
        /// </summary>
        public static string GenerateRandomCode(int length)
        {
            return RandomNumberGenerator.GetString("0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ", length);
        }
    }

    public static class SafeSecurityHelper
    {
        /// <summary>
        /// MD5 的十六进制字符串
        /// </summary>
        public static string Md5Encrypt(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }
    }

    public class ConfigHelper
    {
        /// <summary>
        /// 读取 JSON 配置文件，相对路径从程序目录算起；文件不存在时抛出异常
        /// </summary>
        public T Reader<T>(string path)
        {
            return StringHelper.Deserialize<T>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, path)));
        }
    }
}
