/*
 * Runs the local sign-in and pond server inside the test process and drives the real Manager and
 * DataUpLoader against it. The fixture starts it, proxies all HttpClient traffic through its http
 * port, points the upload URLs at its pond routes and signs in once. OuathKey and the URLs are
 * static, so they are shared by every test.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using OAuth2Lib;
using PondUpLoader.Class;
using PondUpLoader.Class.Com;
using Xunit;
using static PondUpLoader.Class.Com.DataUpLoader;

namespace BackEnd.Tests
{
    /// <summary>スタンドイン（stubs/ApiServer）をプロセス内で起動し、プロキシ設定で両ホストを向ける</summary>
    public class ServiceFixture : IAsyncLifetime
    {
        /// <summary>
        /// Port 0 lets the system choose free ports; the real ones are known only after StartAsync.
        /// </summary>
        public WebApplication App { get; } = ApiServer.Server.Create(new[] { "--urls", "http://127.0.0.1:0;https://127.0.0.1:0" });

        public (Manager.AuthResultStat stat, string token) SignIn { get; private set; }

        public Manager NewManager() => new Manager { ClientId = App.Configuration["ClientId"], SecretId = App.Configuration["ClientSecret"] };

        public async Task InitializeAsync()
        {
            await App.StartAsync();
            // BypassProxyOnLocal keeps loopback calls off the proxy, while the named hosts go
            // through it and https sign-in rides its CONNECT handling.
            HttpClient.DefaultProxy = new WebProxy(App.Urls.First(u => u.StartsWith("http:"))) { BypassProxyOnLocal = true };
            UploadAnalyzeParamUrl = "http://pondservice.example/hanran/parameter/mparameterhanran";
            UploadAnalyzeParamLinkUrl = "http://pondservice.example/hanran/parameter/mrelationhanran";
            UploadAnalyzeResultUrl = "http://pondservice.example/hanran/result/rresulthanran";
            SignIn = await NewManager().GetAccessToken("tameike", "hanran2024");
        }

        public Task DisposeAsync() => App.StopAsync();
    }

    /// <summary>サインインは8080番で待ち受けるため、このクラスの中で一つずつ実行する</summary>
    public class ServiceTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture _fx;

        public ServiceTests(ServiceFixture fx)
        {
            _fx = fx;
            // xUnit makes a new instance per test, so this resets the key that the first test
            // overwrites.
            OuathKey = fx.SignIn.token;
        }

        [Fact]
        public async Task SignIn_GivesTokenThePondServiceAccepts()
        {
            Assert.Equal(Manager.AuthResultStat.Ok, _fx.SignIn.stat);
            var url = UploadAnalyzeParamUrl;
            // With an empty URL UploadParam should throw instead of sending; the URL is put back
            // for the other tests.
            UploadAnalyzeParamUrl = "";
            await Assert.ThrowsAsync<InvalidOperationException>(() => UploadParam("[]"));
            UploadAnalyzeParamUrl = url;
            var (stat, text) = await UploadParam(UpLoaderTests.NewJob("P010").ToParamJson("P010"));
            Assert.Equal(TermResultStatus.Ok, stat);
            Assert.Contains("P010", text);

            // The server's filter answers 401 for a key it never issued.
            OuathKey = "never-issued";
            Assert.Equal(TermResultStatus.UnAuthorized, (await UploadParam("[]")).Item1);
        }

        [Fact]
        public async Task SignIn_WrongPasswordIsUnAuthorizedAndUnknownClientFails()
        {
            // A wrong password gets the mismatch page, reported as UnAuthorized; an unknown client
            // id gets 400 at the authorize step, reported as Fail.
            Assert.Equal(Manager.AuthResultStat.UnAuthorized, (await _fx.NewManager().GetAccessToken("tameike", "wrong")).stat);
            var unknown = _fx.NewManager();
            unknown.ClientId = "unknown";
            Assert.Equal(Manager.AuthResultStat.Fail, (await unknown.GetAccessToken("tameike", "hanran2024")).stat);
        }

        [Fact]
        public async Task DownLoadParam_GivesUploadedFieldsBackAndFailsForUnknownPond()
        {
            var json = UpLoaderTests.NewJob("P020").ToParamJson("P020");
            Assert.Equal(TermResultStatus.Ok, (await UploadParam(json)).Item1);
            var (stat, text) = await DownLoadParam(_fx.SignIn.token, "P020");
            Assert.Equal(TermResultStatus.Ok, stat);
            // The server stores each record wrapped in a one-element array, so one uploaded record
            // comes back as the same array.
            Assert.True(JToken.DeepEquals(JArray.Parse(json), JArray.Parse(text)));

            // An id with nothing stored gets 404, read as Fail with empty text.
            Assert.Equal((TermResultStatus.Fail, ""), await DownLoadParam(_fx.SignIn.token, "none"));
        }

        [Fact]
        public async Task UploadLinkParam_IsKept()
        {
            var link = new PondUpLoader.Class.Request.UploadAnalyzeParamLink { PondId = "C01", FlowArea = "" };
            var (stat, text) = await UploadLinkParam(link.ToParamLinkJson(UpLoaderTests.NewJob("P001")));
            Assert.Equal(TermResultStatus.Ok, stat);
            Assert.Contains("C01 -> P001", text);
        }

        [Fact]
        public async Task UploadResult_SendsRequestAndMinutesFromFileName()
        {
            var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "P001-H_JIKANBETSU_SUISHIN-30.shp");
            File.WriteAllText(path, "shape");
            var (stat, text) = await UploadResult(CfRequestCls.WaterDepth, UpLoaderTests.NewJob("P001"), path);
            Assert.Equal(TermResultStatus.Ok, stat);
            // The -30 in the file name adds 30 minutes, giving 15:30 from the same base that the
            // 90-minute case in UpLoaderTests turns into 16:30; 5 bytes is the length of "shape".
            Assert.Equal("saved rresulthanran: P001 H_JIKANBETSU_SUISHIN 2014-12-31T15:30:00Z P001-H_JIKANBETSU_SUISHIN-30.shp (5 bytes)", text);
        }
    }
}
