/*
 * Hooks into AutoMapper configuration but adds no maps for this plugin's types.
 */
using AutoMapper;
using NormeLor.Frame.Core.AutoMapper;

namespace NormeLor.Service.Plugin.Jwt.Mappings
{
    public class AutoMapperConfiguration : IAutoMapperConfiguration
    {
        public void MapperConfigurationToExpression(IMapperConfigurationExpression cfg)
        {
        }
    }
}
