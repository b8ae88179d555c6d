// Stand-in for the two hosts the library names, answering on 127.0.0.1 through the proxy setting
// (http_proxy=http://127.0.0.1:5080 https_proxy=http://127.0.0.1:5080 no_proxy=127.0.0.1,localhost):
// - api.example: a plain stand-in of the sign-in server for the steps of OAuth2Lib.Manager.GetAccessToken,
//   with the users, client id and secret of appsettings.json; password and client secret are taken over https only,
//   with a self-signed certificate that is kept in the user's root store while the stand-in runs;
// - pondservice.example: a small in-memory replacement of the pond service for DataUpLoader.
using System;
using System.Collections.Concurrent;
using System.IO.Pipelines;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace ApiServer
{
    /// <summary>
    /// Builds the server as a WebApplication that Main runs and that tests can start themselves;
    /// the sign-in and pond data live in concurrent collections made anew by each call to Create.
    /// Every endpoint first peeks at a connection's opening bytes: one starting with CONNECT is
    /// answered 200 and piped both ways to the first https URL on loopback, and any other is handed
    /// on with nothing consumed. Sign-in goes login page (sets csrftoken), login post (checked
    /// against that cookie, sets sessionid), confirm (redirects with a code) and access_token
    /// (removes the code, so it works once, and issues a token). The pond group answers 401 unless
    /// the oauth_consumer_key query value is an issued token.
    /// </summary>
    public static class Server
    {
        public static void Main(string[] args) => Create(args).Run();

        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var san = new SubjectAlternativeNameBuilder();
            san.AddDnsName("api.example");
            var certRequest = new CertificateRequest("CN=api.example", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            certRequest.CertificateExtensions.Add(san.Build());
            var cert = certRequest.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            WebApplication app = null;
            builder.WebHost.ConfigureKestrel(o =>
            {
                o.ConfigureHttpsDefaults(h => h.ServerCertificate = cert);
                //プロキシとしての CONNECT（https）は受けて、https の口へそのままつなぐ
                o.ConfigureEndpointDefaults(lo => lo.Use(next => async ctx =>
                {
                    var read = await ctx.Transport.Input.ReadAsync();
                    if (!read.Buffer.FirstSpan.StartsWith("CONNECT "u8))
                    {
                        ctx.Transport.Input.AdvanceTo(read.Buffer.Start);
                        await next(ctx);
                        return;
                    }
                    ctx.Transport.Input.AdvanceTo(read.Buffer.End);
                    await ctx.Transport.Output.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n"));
                    using var tls = new TcpClient();
                    await tls.ConnectAsync(IPAddress.Loopback, new Uri(app.Urls.First(u => u.StartsWith("https:"))).Port);
                    await Task.WhenAny(ctx.Transport.Input.CopyToAsync(tls.GetStream()), tls.GetStream().CopyToAsync(ctx.Transport.Output));
                }));
            });
            app = builder.Build();
            var trusted = X509CertificateLoader.LoadCertificate(cert.Export(X509ContentType.Cert));
            Trust(store => store.Add(trusted));
            app.Lifetime.ApplicationStopping.Register(() => Trust(store => store.Remove(trusted)));
            var cfg = app.Configuration;
            var sessions = new ConcurrentDictionary<string, string>();
            var codes = new ConcurrentDictionary<string, string>();
            var tokens = new ConcurrentDictionary<string, string>();
            var parameters = new ConcurrentDictionary<string, string>();
            var links = new ConcurrentQueue<JsonNode>();
            var results = new ConcurrentQueue<(JsonNode param, byte[] file)>();

            //
            //　認証サーバ（api.example）
            //
            app.MapGet("/oauth2/authorize/", (HttpRequest req) =>
                req.Query["client_id"] == cfg["ClientId"]
                    ? Results.Text("<html>authorize</html>", "text/html")
                    : Results.BadRequest("invalid client_id"));

            app.MapGet("/tameike/accounts/login/", (HttpResponse res) =>
            {
                res.Cookies.Append("csrftoken", Guid.NewGuid().ToString("N"));
                return Results.Text("<html><form method=\"post\">login</form></html>", "text/html");
            });

            app.MapPost("/tameike/accounts/login/", async (HttpRequest req, HttpResponse res) =>
            {
                var form = await req.ReadFormAsync();
                if (!req.IsHttps || form["csrfmiddlewaretoken"] != req.Cookies["csrftoken"]) { return Results.StatusCode(403); }
                string pw = cfg.GetSection("Users")[form["username"].ToString()];
                if (pw == null || pw != form["password"])
                {
                    return Results.Text("<html>Your username and password didn't match. Please try again.</html>", "text/html");
                }
                var sessionId = Guid.NewGuid().ToString("N");
                sessions[sessionId] = form["username"];
                res.Cookies.Append("sessionid", sessionId);
                return Results.Text("<html>logged in</html>", "text/html");
            });

            app.MapPost("/oauth2/authorize/confirm", (HttpRequest req) =>
            {
                if (!sessions.TryGetValue(req.Cookies["sessionid"] ?? "", out var user)) { return Results.StatusCode(403); }
                var code = Guid.NewGuid().ToString("N");
                codes[code] = user;
                return Results.Redirect(cfg["RedirectUri"] + "?state=STATE&code=" + code);
            });

            app.MapPost("/oauth2/access_token", async (HttpRequest req) =>
            {
                var form = await req.ReadFormAsync();
                if (!req.IsHttps || form["client_id"] != cfg["ClientId"] || form["client_secret"] != cfg["ClientSecret"]
                    || !codes.TryRemove(form["code"].ToString(), out var user))
                {
                    return Results.BadRequest(new { error = "invalid_grant" });
                }
                var token = Guid.NewGuid().ToString("N");
                tokens[token] = user;
                return Results.Json(new { access_token = token, token_type = "Bearer", scope = "read write" });
            });

            //
            //　調整池サービス（pondservice.example）
            //
            var pond = app.MapGroup("/hanran").AddEndpointFilter(async (ctx, next) =>
                tokens.ContainsKey(ctx.HttpContext.Request.Query["oauth_consumer_key"].ToString())
                    ? await next(ctx)
                    : Results.Unauthorized());

            pond.MapPost("/parameter/mparameterhanran/", async (HttpRequest req) =>
            {
                var records = await ReadJsonArray(req);
                foreach (var record in records)
                {
                    parameters[record["pk"].ToString()] = new JsonArray(record.DeepClone()).ToJsonString();
                }
                return Results.Text("saved mparameterhanran: " + string.Join(", ", records.Select(r => r["pk"])));
            });

            pond.MapGet("/parameter/mparameterhanran/", (HttpRequest req) =>
                parameters.TryGetValue(req.Query["id"].ToString(), out var json)
                    ? Results.Text(json, "application/json")
                    : Results.NotFound());

            pond.MapPost("/parameter/mrelationhanran/", async (HttpRequest req) =>
            {
                var records = await ReadJsonArray(req);
                foreach (var record in records) { links.Enqueue(record); }
                return Results.Text("saved mrelationhanran: " + string.Join(", ",
                    records.Select(r => r["fields"]["cfChild"] + " -> " + r["fields"]["parent"])));
            });

            pond.MapPost("/result/rresulthanran/", async (HttpRequest req) =>
            {
                var form = await req.ReadFormAsync();
                var fields = JsonNode.Parse(form["params"].ToString())[0]["fields"];
                var file = form.Files.Single();
                using var stream = new System.IO.MemoryStream();
                await file.CopyToAsync(stream);
                results.Enqueue((fields, stream.ToArray()));
                return Results.Text($"saved rresulthanran: {fields["cfTameikeId"]} {fields["cfRequest"]} {fields["dtfEnd"]} "
                    + $"{file.FileName.Trim('"')} ({stream.Length} bytes)");
            });

            return app;
        }

        private static void Trust(Action<X509Store> change)
        {
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                change(store);
            }
        }

        private static async System.Threading.Tasks.Task<JsonArray> ReadJsonArray(HttpRequest req)
        {
            return (JsonArray)await JsonNode.ParseAsync(req.Body);
        }
    }
}
