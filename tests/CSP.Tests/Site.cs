// Talks to CSP as the browser does, through nginx: CSP on 8080 (directory sign-in on), its copy
// with ADActive=false on 8082, each client with its own session cookie; and reads CSP's database.
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace CSP.Tests
{
    /// <summary>
    /// Each instance has its own HttpClient and CookieContainer, so the session cookie a sign-in
    /// sets is kept for later calls on that instance only. Two instances are two separate sessions.
    /// </summary>
    public class Site
    {
        public const string WithDirectory = "http://127.0.0.1:8080/";
        public const string WithoutDirectory = "http://127.0.0.1:8082/";
        readonly HttpClient client;

        public Site(string root = WithoutDirectory)
        {
            // With redirects off, a response that redirects comes back as it is, with its status
            // and Location header, instead of the page it points to.
            client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false })
            {
                BaseAddress = new System.Uri(root)
            };
        }

        /// <summary>
        /// Signs in on the default root, the one without directory sign-in, with the given staffId
        /// and an empty otherInfo. The response body is dropped and success is not checked; what
        /// carries over is the cookie stored in the container.
        /// </summary>
        public static Site SignedIn(string staffId = "10001")
        {
            Site site = new Site();
            site.Post("LoginServices/LoginUser", new Dictionary<string, string> { { "staffId", staffId }, { "otherInfo", "" } });
            return site;
        }

        /// <summary>
        /// Blocks until the response arrives and returns all of it, so callers can check status
        /// codes and headers as well as the body.
        /// </summary>
        public HttpResponseMessage Send(HttpMethod method, string path, HttpContent content = null)
        {
            return client.SendAsync(new HttpRequestMessage(method, path) { Content = content }).Result;
        }

        public string Get(string path)
        {
            return Send(HttpMethod.Get, path).Content.ReadAsStringAsync().Result;
        }

        public string Post(string path, Dictionary<string, string> form)
        {
            return Send(HttpMethod.Post, path, new FormUrlEncodedContent(form)).Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Form fields go in first as plain string parts, then the bytes as a part named "file"
        /// that carries the given file name.
        /// </summary>
        public string PostFile(string path, string fileName, byte[] data, Dictionary<string, string> form = null)
        {
            MultipartFormDataContent content = new MultipartFormDataContent();
            foreach (var field in form ?? new Dictionary<string, string>())
                content.Add(new StringContent(field.Value), field.Key);
            content.Add(new ByteArrayContent(data), "file", fileName);
            return Send(HttpMethod.Post, path, content).Content.ReadAsStringAsync().Result;
        }

        public static object Scalar(string sql, params object[] values)
        {
            using (MySqlConnection connection = new MySqlConnection("server=127.0.0.1;port=3307;database=CSP;user id=csp;password=csp;charset=utf8mb4"))
            using (MySqlCommand command = new MySqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                connection.Open();
                return command.ExecuteScalar();
            }
        }
    }
}
