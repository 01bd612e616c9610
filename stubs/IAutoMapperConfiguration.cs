// 替身：宿主框架 NormeLor.Frame.Core.AutoMapper 的 IAutoMapperConfiguration。
using AutoMapper;

namespace NormeLor.Frame.Core.AutoMapper
{
    /// <summary>
    /// Lets a type add its mappings to an AutoMapper configuration expression.
    /// </summary>
    public interface IAutoMapperConfiguration
    {
        void MapperConfigurationToExpression(IMapperConfigurationExpression cfg);
    }
}
