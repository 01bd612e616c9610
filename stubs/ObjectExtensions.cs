// 替身：宿主框架 NormeLor.Frame.Core.Common.Extensions 的 To 扩展方法。
using System;

namespace NormeLor.Frame.Core.Common.Extensions
{
    /// <summary>
    /// Converts with Convert.ChangeType, and null or a failed conversion yields the default.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// 转换为默认值的类型，为空或无法转换时返回默认值
        /// </summary>
        public static T To<T>(this object obj, T defaultValue)
        {
            if (obj == null)
            {
                return defaultValue;
            }
            try
            {
                return (T)Convert.ChangeType(obj, typeof(T));
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
