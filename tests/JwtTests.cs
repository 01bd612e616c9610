/*
 * Exercises the Jwt plugin through the example site's real startup. WebApplicationFactory builds
 * the host once for the class, and most tests call plugin services from its container. The cookie
 * tests send HTTP requests through the in-memory server, so the plugin sees a live HttpContext.
 * Login state lives in a shared Redis server, so tests key it on a random user name and each login
 * test uses its own user id. ValidateAsync reports failures as codes 50100 to 50103, and
 * LoginValidateAsync reports them as 50200 and 50201.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Service.Plugin.Caches;
using NormeLor.Service.Plugin.Jwt;
using NormeLor.Service.Plugin.Jwt.DTO;
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace NormeLor.Service.Plugin.Jwt.Tests
{
    /// <summary>
    /// 经示例站点的装配测试插件的每项功能；需要 127.0.0.1:6379 上的 redis-server
    /// </summary>
    public class JwtTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly WebApplicationFactory<Program> factory;
        private readonly IJwtService jwt;
        private readonly IJwtLoginService login;
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own name. The Redis field
        /// {userId}-{name} and the login-list lookups then never match another test or an earlier
        /// run.
        /// </summary>
        private readonly string name = "u" + Guid.NewGuid().ToString("N");

        public JwtTests(WebApplicationFactory<Program> factory)
        {
            this.factory = factory;
            // The first access to factory.Services builds and starts the example host.
            jwt = factory.Services.GetRequiredService<IJwtService>();
            login = factory.Services.GetRequiredService<IJwtLoginService>();
        }

        private JwtIdentity User(int userId)
        {
            return new JwtIdentity { UserId = userId, UserName = name };
        }

        private async Task<HttpClient> CookieLoginAsync(int userId)
        {
            // The default client keeps cookies, so the CwtToken cookie set by /login is sent with
            // later requests from this client.
            var client = factory.CreateClient();
            (await client.GetAsync($"/login?userId={userId}&userName={name}")).EnsureSuccessStatusCode();
            return client;
        }

        [Fact]
        public void Start_ResolvesThePluginServices()
        {
            Assert.NotNull(factory.Services.GetRequiredService<IJwtService>());
            Assert.NotNull(factory.Services.GetRequiredService<IJwtLoginService>());
            Assert.NotNull(factory.Services.GetRequiredService<IJwtCookieService>());
        }

        [Fact]
        public void Settings_ReadFromConfigFile_DefaultsWhenMissing()
        {
            // Checks that the key loaded from config/Jwt.json is at least 32 characters long.
            Assert.True(jwt.GetConfig().SecurityKey.Length >= 32);
            var path = Path.Combine(AppContext.BaseDirectory, "config/Jwt.json");
            // With the file moved away, the asserts expect GetConfig to read the file again and
            // fall back to an empty key and 300 minutes. xUnit runs the tests of one class one at
            // a time, so no other test here sees the file missing. The finally block restores the
            // file even when an assert fails.
            File.Move(path, path + ".bak");
            try
            {
                var config = factory.Services.GetRequiredService<IJwtService>().GetConfig();
                Assert.Equal("", config.SecurityKey);
                Assert.Equal(300, config.ExpiresMinute);
            }
            finally
            {
                File.Move(path + ".bak", path);
            }
        }

        [Fact]
        public async Task CreateToken_ValidatesWithItsPayload()
        {
            // The userid claim goes in as the string "41" and must come back as the integer 41.
            var identity = await jwt.ValidateAsync(jwt.CreateToken(new Dictionary<string, object> { { "userid", "41" }, { "username", name } }), null);
            Assert.True(identity.Success);
            Assert.Equal(41, identity.UserId);
            Assert.Equal(name, identity.UserName);
        }

        [Fact]
        public async Task CreateTokenByHandler_ValidatesAndCarriesItsClaims()
        {
            var token = jwt.CreateTokenByHandler(new Dictionary<string, object> { { "userid", "42" }, { "username", name } });
            var identity = await jwt.ValidateAsync(token, null);
            Assert.True(identity.Success);
            Assert.Equal(42, identity.UserId);
            // GetPayLoad gives the decoded claims by name, so the handler-made token carries
            // username unchanged.
            Assert.Equal(name, jwt.GetPayLoad(token)["username"]);
        }

        [Fact]
        public async Task ValidateAsync_RefusesEmptyMalformedForgedAndExpired()
        {
            var token = jwt.CreateTokenByHandler(new Dictionary<string, object> { { "userid", "42" }, { "username", name } });
            // Builds header.payload with nbf 1 and exp 2 seconds after the epoch, which is long
            // past. It is signed below with HMAC-SHA256 over that text, using the configured key
            // as ASCII, so only the expiry can fail.
            var body = Base64UrlEncoder.Encode("{\"alg\":\"HS256\"}") + "." + Base64UrlEncoder.Encode("{\"nbf\":1,\"exp\":2}");
            var expired = body + "." + Base64UrlEncoder.Encode(HMACSHA256.HashData(Encoding.ASCII.GetBytes(jwt.GetConfig().SecurityKey), Encoding.UTF8.GetBytes(body)));
            // Tokens are refused as follows: an empty token gives 50100; "a.b" has two segments,
            // giving 50101; a trailing "x" alters the signature, giving 50102; and the correctly
            // signed expired token gives 50103.
            Assert.Equal("50100", (await jwt.ValidateAsync("", null)).Code);
            Assert.Equal("50101", (await jwt.ValidateAsync("a.b", null)).Code);
            Assert.Equal("50102", (await jwt.ValidateAsync(token + "x", null)).Code);
            Assert.Equal("50103", (await jwt.ValidateAsync(expired, null)).Code);
        }

        [Fact]
        public async Task CreatLoginJwtAsync_KeepsInnerTokenInRedisAndAddsRecord()
        {
            // The returned outer JWT carries the inner token in its Token claim. For user 6 that
            // inner token must be stored under JwtInfoCheck with field "6-" plus the name. The ""
            // default turns a missing entry into a failed match.
            var inner = jwt.GetPayLoad(await login.CreatLoginJwtAsync(User(6)))["Token"].ToString();
            var redis = factory.Services.GetRequiredService<IRedisCachesService>();
            Assert.Equal(inner, await redis.HashMinutehGetAsync("JwtInfoCheck", $"6-{name}", ""));
            Assert.Contains(await login.JwtLoginRedisListAsync(), record => record.Token == inner && record.UserInfoCode == name);
        }

        [Fact]
        public async Task LoginValidateAsync_AcceptsCurrentLogin_RefusesReplacedTokenAndUserZero()
        {
            var first = await login.CreatLoginJwtAsync(User(7));
            var identity = await login.LoginValidateAsync(first);
            Assert.True(identity.Success);
            Assert.Equal(7, identity.UserId);
            Assert.Equal(name, identity.UserName);
            // A second login for user 7 replaces the stored inner token, so the first JWT now
            // fails with 50201.
            await login.CreatLoginJwtAsync(User(7));
            Assert.Equal("50201", (await login.LoginValidateAsync(first)).Code);
            // A login created for user id 0 is refused with 50200.
            Assert.Equal("50200", (await login.LoginValidateAsync(await login.CreatLoginJwtAsync(User(0)))).Code);
        }

        [Fact]
        public async Task RefreshLoginJwtAsync_ReturnsValidJwt_RefusesEarlierJwt()
        {
            var token = await login.CreatLoginJwtAsync(User(8));
            // The refreshed JWT validates, while the one issued before the refresh is refused with
            // 50201.
            Assert.True((await login.LoginValidateAsync(await login.RefreshLoginJwtAsync(User(8)))).Success);
            Assert.Equal("50201", (await login.LoginValidateAsync(token)).Code);
        }

        [Fact]
        public async Task ResettingLoginJwtAsync_RefusesEarlierJwt()
        {
            var token = await login.CreatLoginJwtAsync(User(9));
            Assert.True((await login.ResettingLoginJwtAsync(User(9))).Success);
            Assert.Equal("50201", (await login.LoginValidateAsync(token)).Code);
        }

        [Fact]
        public async Task OutLoginJwtAsync_RefusesTheJwt()
        {
            var token = await login.CreatLoginJwtAsync(User(10));
            // Logging out by id and name leaves the earlier JWT refused with 50201.
            await login.OutLoginJwtAsync(10, name);
            Assert.Equal("50201", (await login.LoginValidateAsync(token)).Code);
        }

        [Fact]
        public async Task Logins_ListsRecordWithUserTokenIpAndTimes()
        {
            // TestServer.SendAsync builds the HttpContext directly, letting the test set
            // RemoteIpAddress. The login record's Ip should then read 127.0.0.1.
            await factory.Server.SendAsync(context =>
            {
                context.Request.Method = "GET";
                context.Request.Path = "/login";
                context.Request.QueryString = new QueryString($"?userId=11&userName={name}");
                context.Connection.RemoteIpAddress = IPAddress.Loopback;
            });
            var records = await factory.CreateClient().GetFromJsonAsync<List<JwtLoginPostModel>>("/logins");
            // Assert.Single fails on zero or several matches; the unique name makes exactly one
            // record expected.
            var record = Assert.Single(records, item => item.UserInfoCode == name);
            Assert.Equal(11, record.UserInfoId);
            Assert.Equal(32, record.Token.Length);
            Assert.Equal("127.0.0.1", record.Ip);
            Assert.True(record.FailureTime > record.CreatTime);
        }

        [Fact]
        public async Task CookieLogin_SetsCookieAndReturnsUser()
        {
            // HandleCookies is false so the Set-Cookie header stays on the response. A JWT begins
            // with "ey" because its header is base64url-encoded JSON starting with {".
            var response = await factory.CreateClient(new WebApplicationFactoryClientOptions { HandleCookies = false }).GetAsync($"/login?userId=12&userName={name}");
            Assert.Contains(response.Headers.GetValues("Set-Cookie"), cookie => cookie.StartsWith("CwtToken=ey"));
            var result = await response.Content.ReadFromJsonAsync<ResultBaseModel>();
            Assert.True(result.Success);
            // For a cookie login, the result carries the user id in Id and the user name in Code.
            Assert.Equal(12, result.Id);
            Assert.Equal(name, result.Code);
        }

        [Fact]
        public async Task CookieAccount_ReturnsIdentity_RemovesBadCookie()
        {
            var identity = await (await CookieLoginAsync(13)).GetFromJsonAsync<JwtIdentity>("/account");
            Assert.True(identity.Success);
            Assert.Equal(13, identity.UserId);
            var request = new HttpRequestMessage(HttpMethod.Get, "/account");
            // A hand-written Cookie header sends a malformed token. The response must fail and
            // delete the cookie, which ASP.NET Core does with an empty value that expires in 1970.
            request.Headers.Add("Cookie", "CwtToken=bad");
            var response = await factory.CreateClient(new WebApplicationFactoryClientOptions { HandleCookies = false }).SendAsync(request);
            Assert.False((await response.Content.ReadFromJsonAsync<JwtIdentity>()).Success);
            Assert.Contains(response.Headers.GetValues("Set-Cookie"), cookie => cookie.StartsWith("CwtToken=;") && cookie.Contains("1970"));
        }

        [Fact]
        public async Task CookieReset_RefusesTheCookieLogin()
        {
            var client = await CookieLoginAsync(14);
            (await client.GetAsync($"/reset?userId=14&userName={name}")).EnsureSuccessStatusCode();
            Assert.Equal("50201", (await client.GetFromJsonAsync<JwtIdentity>("/account")).Code);
        }

        [Fact]
        public async Task CookieLogout_EndsTheSignIn()
        {
            var client = await CookieLoginAsync(15);
            (await client.GetAsync("/logout")).EnsureSuccessStatusCode();
            Assert.False((await client.GetFromJsonAsync<JwtIdentity>("/account")).Success);
        }
    }
}
