/*
 * Logs in to an OAuth2 authorization-code flow by imitating a browser, then exchanges the
 * resulting grant code for an access token. GetAccessToken is the only public entry point and runs
 * the private steps in a fixed order, stopping at the first one that returns false: open the
 * authorize page, load the login page to get a CSRF cookie, post the credentials, then post the
 * consent form. A loopback TCP listener catches the request that carries the grant code and trades
 * it for the token. The steps share state through instance members: CsrfToken feeds the login
 * form, ErrorMessage and RecvStatusCode record the last failure, and _accessToken is written by
 * the listener's continuation.
 */
using Codeplex.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace OAuth2Lib
{
    public class Manager
    {
        /// <summary>
        /// Set only inside GetGrantCode, either by the listener task's continuation or by its
        /// HttpRequestException handler, and returned by GetAccessToken when every step succeeds.
        /// </summary>
        private string _accessToken;
        /// <summary>
        /// Filled by GetCsrfToken from the login page cookie and posted as csrfmiddlewaretoken by
        /// PostLogin; GetAccessToken overwrites it after login with the cookie read for the
        /// authorize URL.
        /// </summary>
        public string CsrfToken = "";
        public string CsrfSessionId = "";
        /// <summary>
        /// Holds the text after "&amp;code=" in the captured request line, already lowercased.
        /// </summary>
        private string _grantCode = "";
        /// <summary>
        /// Given to the handler in GetAccessToken, so cookies gathered during one call stay in this
        /// container after the handler is disposed and remain visible through CookieObj.
        /// </summary>
        private CookieContainer _cookie = new CookieContainer();
        //
        //　初期化処理
        //

        /// <summary>
        /// 初期化処理
        /// </summary>
        public Manager()
        {
        }

        //
        //　プロパティ
        //

        /// <summary>
        /// 手に入れたアクセストークンを受け取る
        /// </summary>
        public string AccessToken
        {
            get => _accessToken;
            set => _accessToken = value;
        }

        /// <summary>
        /// Client ID
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Secret ID
        /// </summary>
        public string SecretId { get; set; }

        /// <summary>
        /// クッキー情報
        /// </summary>
        public CookieContainer CookieObj
        {
            get => _cookie;
            set => _cookie = value;
        }

        /// <summary>
        /// エラー発生時のメッセージ
        /// </summary>
        public string ErrorMessage { get; set; } = null;

        /// <summary>
        /// 受信メッセージ
        /// </summary>
        public string RecvText { get; set; } = null;

        /// <summary>
        /// 受信ステータスコード
        /// </summary>
        public HttpStatusCode RecvStatusCode { get; set; } = 0;

        //
        //　外部に公開しているメソッド
        //

        /// <summary>
        /// アクセストークンを取得する
        /// </summary>
        /// <param name="loginId">Login ID</param>
        /// <param name="loginPw">Login Password</param>
        /// <returns>Ok：アクセストークンを返す</returns>
        public async Task<(AuthResultStat stat, string acsToken)> GetAccessToken(string loginId, string loginPw)
        {
            // Clears the previous failure's text before any step runs.
            ErrorMessage = "";
            return await Task.Run(async () =>
            {
                // Cookies must be on and kept in one container, because the CSRF and session
                // cookies set by earlier responses have to go out with later requests.
                using (HttpClientHandler handler = new HttpClientHandler() { CookieContainer = _cookie, AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate, UseCookies = true })
                {
                    using (HttpClient client = new HttpClient(handler))
                    {
                        client.DefaultRequestHeaders.ConnectionClose = false;
                        client.DefaultRequestHeaders.Add("Accept", "*/*");
                        client.DefaultRequestHeaders.Add("Accept-Language", "ja");
                        client.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 10.0; WOW64; Trident/7.0; rv:11.0) like Gecko");
                        client.DefaultRequestHeaders.Add("Accept-Encoding", "gzip, deflate");
                        client.DefaultRequestHeaders.Add("Host", "api.example");
                        client.DefaultRequestHeaders.Add("Connection", "Keep-Alive");
                        client.DefaultRequestHeaders.ExpectContinue = false;

                        //OAuth認証開始
                        if (!await OAuthRequest(client, ClientId)) { return (AuthResultStat.Fail, ""); }
                        // The login page is loaded only after the authorize request has succeeded,
                        // and the credentials are posted half a second after the CSRF token is
                        // found.
                        if (!await GetCsrfToken(client, handler, ClientId)) { return (AuthResultStat.Fail, ""); }
                        await Task.Delay(500);

                        //ログイン処理
                        if (!await PostLogin(client, ClientId, (loginId, loginPw)))
                        {
                            // UnAuthorized is returned only when PostLogin recorded 401, either
                            // from the server or from a matched failure message; every other login
                            // failure becomes Fail.
                            if (RecvStatusCode == HttpStatusCode.Unauthorized) { return (AuthResultStat.UnAuthorized, ""); }
                            else { return (AuthResultStat.Fail, ""); }
                        }
                        // The CSRF cookie is read again after login, this time for the authorize
                        // URL, and this value rather than the earlier one goes into the consent
                        // form.
                        var csrf = GetCookie(handler, "http://api.example/oauth2/authorize", "csrftoken");
                        CsrfToken = csrf;
                        CsrfSessionId = GetCookie(handler, "http://api.example/oauth2/authorize", "sessionid");

                        //OAuth認可処理
                        if (!await GetGrantCode(client, (ClientId, SecretId, csrf))) { return (AuthResultStat.Fail, ""); }
                    }
                }
                // Reached only when all four steps returned true; the token is whatever
                // GetGrantCode left in _accessToken.
                return (AuthResultStat.Ok, _accessToken);
            });
        }

        //
        //　ここから内部の処理
        //

        /// <summary>
        /// OAuth認可リクエストを送信する
        /// </summary>
        /// <param name="client">使用するHttpクライアント</param>
        /// <param name="clientId">Client ID</param>
        /// <returns>Ok：True / Error:False</returns>
        private async Task<bool> OAuthRequest(HttpClient client, string clientId)
        {
            // Requests the authorize endpoint with response_type=code, scope read+write and the
            // fixed state value STATE.
            StringBuilder URL = new StringBuilder();
            URL.Append("http://api.example/oauth2/authorize/");
            URL.Append("?client_id=");
            URL.Append(clientId);
            URL.Append("&response_type=code&scope=read+write&state=STATE");
            HttpResponseMessage postResult = await client.GetAsync(URL.ToString());
            // The body is stored in RecvText before the status check, so it is kept even when the
            // request fails.
            RecvText = await postResult.Content.ReadAsStringAsync();
            if (!postResult.IsSuccessStatusCode)
            {
                ErrorMessage = "Code:" + postResult.StatusCode;
                return false;
            }
            // The status is recorded only on success, so a failure leaves the previous
            // RecvStatusCode unchanged.
            RecvStatusCode = postResult.StatusCode;

            return true;
        }

        /// <summary>
        /// ログインページからCSRFトークンを取得する
        /// </summary>
        /// <param name="client">使用するHttpクライアント</param>
        /// <param name="handler">使用するHttpクライアントハンドラ</param>
        /// <param name="clientId">Client ID</param>
        /// <returns>Ok：True / Error:False</returns>
        private async Task<bool> GetCsrfToken(HttpClient client, HttpClientHandler handler, string clientId)
        {
            // Loads the login page twice: first plain, then with the authorize query as the
            // percent-encoded next parameter. In that parameter %3F stands for '?', %26 for '&',
            // %3D for '=' and %2B for '+'.
            StringBuilder URL = new StringBuilder();
            URL.Append("http://api.example/tameike/accounts/login/");
            HttpResponseMessage postResult = await client.GetAsync(URL.ToString());
            if (!postResult.IsSuccessStatusCode)
            {
                ErrorMessage = "Code:" + postResult.StatusCode;
                return false;
            }
            await Task.Delay(1000);

            URL.Clear();
            URL.Append("http://api.example/tameike/accounts/login/");
            URL.Append("?next=/oauth2/authorize/%3Fclient_id%3D");
            URL.Append(clientId);
            URL.Append("%26response_type%3Dcode%26scope%3Dread%2Bwrite%26state%3DSTATE");
            postResult = await client.GetAsync(URL.ToString());
            if (!postResult.IsSuccessStatusCode)
            {
                ErrorMessage = "Code:" + postResult.StatusCode;
                return false;
            }
            // GetCookie compares lowercased cookie names, so the name passed here has to be
            // lowercase.
            string csrf = GetCookie(handler, "http://api.example", "csrftoken");
            // A missing or blank cookie also clears CsrfToken, so PostLogin cannot send an older
            // value.
            if (string.IsNullOrWhiteSpace(csrf))
            {
                ErrorMessage = "Not Found CSRF Cookie!";
                CsrfToken = "";
                return false;
            }
            else
            {
                CsrfToken = csrf;
            }
            return true;
        }


        /// <summary>
        /// ログイン情報をPostする
        /// </summary>
        /// <param name="client">使用するHttpクライアント</param>
        /// <param name="clientId">Client ID</param>
        /// <param name="users">Login IDとパスワード</param>
        /// <returns>Ok：True / Error:False</returns>
        private async Task<bool> PostLogin(HttpClient client, string clientId, (string id, string pw) users)
        {
            StringBuilder targetURL = new StringBuilder();
            targetURL.Append("https://api.example/tameike/accounts/login/?next=/oauth2/authorize/%3Fclient_id%3D");
            targetURL.Append(clientId);
            targetURL.Append("%26response_type%3Dcode%26scope%3Dread%2Bwrite%26state%3DSTATE");
            // These headers go into the client's defaults, not into this one request, so they
            // remain on the consent post in GetGrantCode.
            client.DefaultRequestHeaders.Add("Referer", targetURL.ToString());
            client.DefaultRequestHeaders.Add("Pragma", "no-cache");
            // Accept is removed first because Add appends values to an existing header rather than
            // replacing it.
            client.DefaultRequestHeaders.Remove("Accept");
            client.DefaultRequestHeaders.Add("Accept", "image/gif, image/jpeg, image/pjpeg, application/x-ms-application, application/xaml+xml, application/x-ms-xbap, */*");

            StringBuilder postNext = new StringBuilder();
            postNext.Append("/oauth2/authorize/?client_id=");
            postNext.Append(clientId);
            postNext.Append("&response_type=code&scope=read+write&state=STATE");
            // The form sends the token from GetCsrfToken, the credentials, and next with the
            // unencoded authorize path and query.
            FormUrlEncodedContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>> {
                    new KeyValuePair<string, string>("csrfmiddlewaretoken", CsrfToken),
                    new KeyValuePair<string, string>("username", users.id),
                    new KeyValuePair<string, string>("password", users.pw),
                    new KeyValuePair<string, string>("next", postNext.ToString()), });

            targetURL.Clear();
            targetURL.Append("https://api.example/tameike/accounts/login/");
            // The handler follows redirects by default, so the status and body checked below
            // belong to the final page of the login post.
            HttpResponseMessage postResult = await client.PostAsync(targetURL.ToString(), content);
            if (!postResult.IsSuccessStatusCode)
            {
                RecvStatusCode = postResult.StatusCode;
                ErrorMessage = "Code:" + postResult.StatusCode;
                return false;
            }

            // A 2xx response can still be a rejected login. The body is lowercased and searched
            // for this text, so the search text has to stay lowercase.
            string loginFailMsg = "your username and password didn't match";
            string html = await postResult.Content.ReadAsStringAsync();
            if (html.ToLower().IndexOf(loginFailMsg, StringComparison.CurrentCulture) != -1)
            {
                string msg = "Your username and password didn't match. Please try again.";
                // The status is set to 401 by hand so that GetAccessToken can tell bad credentials
                // apart from other failures.
                RecvStatusCode = HttpStatusCode.Unauthorized;
                ErrorMessage = msg;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 認可コードを取得してアクセストークンを取得する
        /// </summary>
        /// <param name="client">使用するHttpクライアント</param>
        /// <param name="clInfo">クライアント情報（トークンなど）</param>
        /// <returns>Ok：True / Error:False</returns>
        private async Task<bool> GetGrantCode(HttpClient client, (string clientId, string clientSecret, string csrfToken) clInfo)
        {
            // The consent form sends the post-login CSRF token, the scope field three times, and
            // the authorize button value.
            List<KeyValuePair<string, string>> postList = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("csrfmiddlewaretoken", clInfo.csrfToken),
                new KeyValuePair<string, string>("scope", "read"),
                new KeyValuePair<string, string>("scope", "write"),
                new KeyValuePair<string, string>("scope", "read+write"),
                new KeyValuePair<string, string>("authorize", "許可する") };
            FormUrlEncodedContent content = new FormUrlEncodedContent(postList);
            client.DefaultRequestHeaders.Remove("Referer");
            client.DefaultRequestHeaders.Add("Referer", "http://api.example/oauth2/authorize/confirm");

            StringBuilder targetURL = new StringBuilder();
            targetURL.Append("http://api.example/oauth2/authorize/confirm");

            // These locals are written by the listener task and read by the continuation and the
            // catch handler below.
            string redText = "";
            string acsTokenJson = "";
            Task tokenTask = null;
            try
            {
                //クライアント側に応答が返ってくるのち、
                //サーバ側でアクセストークンを発行するので、
                //先にこちらを開始させておく
                var listenTask = Task.Run(() =>
                {
                    TcpListener server = new TcpListener(IPAddress.Loopback, 8080);
                    server.Start();
                    using (TcpClient tcpClient = server.AcceptTcpClient())
                    {
                        StreamReader sr = new StreamReader(tcpClient.GetStream());
                        StringBuilder sb = new StringBuilder();
                        string line;
                        // Reads header lines until the blank line that ends an HTTP request head.
                        // The lines are joined without separators, so the request line comes
                        // first.
                        while ((line = sr.ReadLine()) != null)
                        {
                            sb.Append(line);
                            if (line.Length == 0) { break; }
                        }
                        redText = sb.ToString();
                        // The second space-separated token is the request target. For example,
                        // "GET /cb?state=STATE&code=Ab1 HTTP/1.1" gives
                        // "/cb?state=state&code=ab1".
                        string redMsg = redText.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries)[1].ToLower();
                        string header = "&code=";
                        // The check is > 0, so a match at index 0 is skipped. Everything after
                        // "&code=" is taken, so the code must be the last parameter; in the
                        // example above _grantCode becomes "ab1".
                        int idxCode = redMsg.IndexOf(header, StringComparison.Ordinal);
                        if (idxCode > 0)
                        {
                            _grantCode = redMsg.Substring(idxCode + header.Length);
                            targetURL.Clear();
                            targetURL.Append("https://api.example/oauth2/access_token");
                            List<KeyValuePair<string, string>> parameter = new List<KeyValuePair<string, string>> {
                                new KeyValuePair<string, string>("grant_type", "authorization_code"),
                                new KeyValuePair<string, string>("client_id", clInfo.clientId),
                                new KeyValuePair<string, string>("client_secret", clInfo.clientSecret),
                                new KeyValuePair<string, string>("code", _grantCode)};
                            content = new FormUrlEncodedContent(parameter);
                            // The token exchange uses a fresh client with no shared cookies and no
                            // browser headers, and waits with .Result because this lambda is
                            // synchronous.
                            using (HttpClientHandler innerHandler = new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate, UseCookies = true })
                            using (HttpClient innerClient = new HttpClient(innerHandler))
                            {
                                HttpResponseMessage postResult = innerClient.PostAsync(targetURL.ToString(), content).Result;
                                string json = postResult.Content.ReadAsStringAsync().Result;
                                // On failure acsTokenJson stays empty, which the catch handler
                                // below treats as no token.
                                if (!postResult.IsSuccessStatusCode)
                                {
                                    ErrorMessage = "Code:" + postResult.StatusCode;
                                    RecvStatusCode = postResult.StatusCode;
                                    acsTokenJson = "";
                                }
                                else
                                {
                                    acsTokenJson = json;
                                }
                            }
                        }
                        //Listener終了
                        server.Stop();
                    }
                });

                // Runs after the listener task ends and reads access_token from the stored JSON
                // into _accessToken, after first setting it to "".
                tokenTask = listenTask.ContinueWith(r =>
                {
                    _accessToken = "";
                    if (r.IsCompleted)
                    {
                        _accessToken = DynamicJson.Parse(acsTokenJson).access_token;
                    }
                });
                // The listener must already be accepting before the consent post goes out; a
                // request arriving earlier would find nothing listening on port 8080.
                await Task.Delay(1500);

                // If this post ends in HttpRequestException, the handler below still counts it as
                // a success as long as the listener has stored token JSON.
                HttpResponseMessage redResult = await client.PostAsync(targetURL.ToString(), content);
                await Task.Delay(1000);
                RecvText = await redResult.Content.ReadAsStringAsync();
                if (!redResult.IsSuccessStatusCode)
                {
                    ErrorMessage = "Code:" + redResult.StatusCode;
                    RecvStatusCode = redResult.StatusCode;

                    return false;
                }
            }
            catch (HttpRequestException)
            {
                // Without token JSON there is nothing to recover, so the step fails.
                if (string.IsNullOrWhiteSpace(acsTokenJson)) { return false; }
                // Waiting on WhenAny lets the continuation finish without rethrowing any exception
                // it raised.
                await Task.WhenAny(tokenTask);
                // If the continuation left the token empty, the JSON is parsed once more with
                // errors caught, and success depends on getting a non-blank token.
                if (string.IsNullOrWhiteSpace(_accessToken))
                {
                    try
                    {
                        _accessToken = DynamicJson.Parse(acsTokenJson).access_token;
                    }
                    catch (Exception)
                    {
                        _accessToken = "";
                    }
                    return !string.IsNullOrWhiteSpace(_accessToken);
                }
                return true;
            }
            catch (Exception)
            {
                // Any other exception fails the step and leaves ErrorMessage as it was.
                return false;
            }
            return true;
        }

        /// <summary>
        /// クッキー文字列の取得
        /// </summary>
        /// <param name="handler">クッキーを保持するHttpクライアントハンドラ</param>
        /// <param name="cookieUrl">クッキーを取得するURL</param>
        /// <param name="targetName">取得するクッキー名（小文字）</param>
        /// <returns>クッキーの値（見つからない場合は空文字）</returns>
        private string GetCookie(HttpClientHandler handler, string cookieUrl, string targetName)
        {
            // GetCookies returns the cookies whose domain and path match this URI. Names are
            // lowercased before comparison, and the first match wins; the result is "" when
            // nothing matches.
            Uri uri = new Uri(cookieUrl);
            IEnumerable<Cookie> responseCookies = handler.CookieContainer.GetCookies(uri).Cast<Cookie>();
            string ret = string.Empty;
            foreach (Cookie item in responseCookies)
            {
                if (item.Name.ToLower() == targetName)
                {
                    ret = item.Value;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Token認証の結果値
        /// </summary>
        public enum AuthResultStat
        {
            Ok = 0,
            Fail = 1,
            /// <summary>
            /// The value 401 equals the HTTP Unauthorized status code, matching the RecvStatusCode
            /// check in GetAccessToken.
            /// </summary>
            UnAuthorized = (int)HttpStatusCode.Unauthorized
        }

    }

}
