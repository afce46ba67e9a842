// Stand-in for the Brarovo server's HTTP API that BrarovoApiClient calls: authorize with a login and
// password (answers a token), list products by id with their cooking place type, log out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Brarovo.Front.Api.PrideNix.BrarovoApi;
using Newtonsoft.Json;

namespace FrontHost
{
    public class BrarovoServerApi : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _login;
        private readonly string _password;
        private readonly List<ProductCookingPlace> _products;
        private readonly HashSet<string> _tokens = new HashSet<string>();

        public BrarovoServerApi(string address, string login, string password, List<ProductCookingPlace> products)
        {
            _listener.Prefixes.Add(address);
            _login = login;
            _password = password;
            _products = products;
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    Answer(context);
                }
            });
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            var key = request.QueryString["key"];
            var status = 200;
            var answer = "";
            lock (_tokens)
            {
                switch (request.Url.Segments.Last())
                {
                    case "auth":
                        var form = HttpUtility.ParseQueryString(body);
                        if (form["login"] == _login && form["password"] == _password)
                        {
                            answer = Guid.NewGuid().ToString("N");
                            _tokens.Add(answer);
                        }
                        else status = 401;
                        break;
                    case "cooking-places":
                        if (key == null || !_tokens.Contains(key)) { status = 401; break; }
                        var ids = JsonConvert.DeserializeObject<List<Guid>>(body);
                        answer = JsonConvert.SerializeObject(_products.Where(p => ids.Contains(p.ProductId)));
                        break;
                    case "logout":
                        if (key == null || !_tokens.Remove(key)) status = 401;
                        break;
                    default:
                        status = 404;
                        break;
                }
            }

            Console.WriteLine($"[Brarovo server API] {request.HttpMethod} {request.Url.AbsolutePath} -> {status}");
            var bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
