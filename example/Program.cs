// 示例站点：承担宿主框架的那部分工作，加载 Jwt 插件并映射它的调用。
using NormeLor.Frame.Core;
using NormeLor.Service.Geetest;
using NormeLor.Service.Plugin.Caches;
using NormeLor.Service.Plugin.Jwt;
using NormeLor.Service.Plugin.Jwt.DTO;
using NormeLor.Service.Plugin.Jwt.Mappings;

// Registers the cache services and AutoMapper profiles, then runs the ModuleInitializer
// registration actions, builds the app and maps GET endpoints that pass query values and the
// injected plugin service to the plugin's calls.
var builder = WebApplication.CreateBuilder(args);
builder.Services.AddHttpContextAccessor();
builder.Services.AddSingleton<IRedisCachesService, RedisCachesService>();
builder.Services.AddSingleton<IGeneralCacheServer, GeneralCacheServer>();
builder.Services.AddAutoMapper(cfg => new AutoMapperConfiguration().MapperConfigurationToExpression(cfg));
// OrderBy is stable, so lower keys run first and actions with equal keys keep their listed order.
foreach (var action in new ModuleInitializer().ConfigureServicesActionsByPriorities.OrderBy(item => item.Key))
{
    action.Value(builder.Services);
}

var app = builder.Build();
// This must be set after Build and before requests arrive, because the cookie and IP helpers reach
// the current request only through this static accessor.
HttpMyContext.Accessor = app.Services.GetRequiredService<IHttpContextAccessor>();

app.MapGet("/login", (int userId, string userName, IJwtCookieService jwt) => jwt.UserLoginAsync(new JwtIdentity { UserId = userId, UserName = userName }));
app.MapGet("/account", (IJwtCookieService jwt) => jwt.AccountUseridAsync());
app.MapGet("/reset", (int userId, string userName, IJwtCookieService jwt) => jwt.ResettinUserLoginAsync(new JwtIdentity { UserId = userId, UserName = userName }));
app.MapGet("/logout", (IJwtCookieService jwt) => jwt.UserOut());
app.MapGet("/logins", (IJwtLoginService jwt) => jwt.JwtLoginRedisListAsync());
app.Run();
