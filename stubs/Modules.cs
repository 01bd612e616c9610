// 替身：宿主框架 NormeLor.Frame.Core.Modules 的模块初始化类型，只含插件调用的成员。
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;

namespace NormeLor.Frame.Core.Modules
{
    /// <summary>
    /// Exposes service-registration actions keyed by an integer priority.
    /// </summary>
    public interface IModuleInitializer
    {
        /// <summary>
        /// 按优先级排列的服务注册动作
        /// </summary>
        IEnumerable<KeyValuePair<int, Action<IServiceCollection>>> ConfigureServicesActionsByPriorities { get; }
    }

    public abstract class ModuleInitializerBase : IModuleInitializer
    {
        public abstract IEnumerable<KeyValuePair<int, Action<IServiceCollection>>> ConfigureServicesActionsByPriorities { get; }
    }
}
