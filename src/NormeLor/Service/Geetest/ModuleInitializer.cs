/*
 * Registers the three JWT services as transient at priority 20300. Being transient, every
 * resolution builds a new JwtService, which rereads config/Jwt.json, and each JwtLoginService
 * takes its config from the JwtService instance it receives. A JwtCookieService request thus
 * builds its own JwtLoginService and JwtService in turn.
 */
using Microsoft.Extensions.DependencyInjection;
using NormeLor.Frame.Core.Modules;
using NormeLor.Service.Plugin.Jwt;
using NormeLor.Service.Plugin.Jwt.Implementation;
using System;
using System.Collections.Generic;

namespace NormeLor.Service.Geetest
{
    public class ModuleInitializer : ModuleInitializerBase, IModuleInitializer
    {
        public override IEnumerable<KeyValuePair<int, Action<IServiceCollection>>> ConfigureServicesActionsByPriorities => new Dictionary<int, Action<IServiceCollection>>
        {
            { 20300, AddCoreServices }
        };

        ////<summary>
        ///服务
        ///</summary>
        ///<param name="services"> </param>
        private void AddCoreServices(IServiceCollection services)
        {
            services.AddTransient<IJwtService, JwtService>();
            services.AddTransient<IJwtLoginService, JwtLoginService>();
            services.AddTransient<IJwtCookieService, JwtCookieService>();
        }



    }
}
