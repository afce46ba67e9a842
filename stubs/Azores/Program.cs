// Stand-in for the Azores ordering/payment service that the PrideNix plug-in connects to.
// Usage: dotnet Azores.dll <path to app.config>
// It reads WebSocketAddress, AuthHeaderName and AuthHeaderValue from the plug-in's app.config,
// listens on loopback at that address's host and port, accepts the plug-in's WebSocket only with
// the auth header (else 401), prints every message the plug-in sends as "<- <json>", and on
// POST /send passes a JSON-RPC request to the plug-in and answers the reply whose "id" equals the
// request's "idempotencyKey" (503 when no plug-in is connected, 504 after 30 s without a reply).
using System.Net;
using System.Net.WebSockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: dotnet Azores.dll <path to app.config>");
    return 2;
}

Uri wsUri;
string authName, authValue;
try
{
    var settings = ReadSettings(args[0]);
    string Setting(string name) => settings.TryGetValue(name, out var v) && v.Length > 0
        ? v : throw new InvalidOperationException($"setting {name} missing in {args[0]}");
    wsUri = new Uri(Setting("WebSocketAddress"));
    authName = Setting("AuthHeaderName");
    authValue = Setting("AuthHeaderValue");
}
catch (Exception e)
{
    Console.Error.WriteLine($"Azores: cannot read settings: {e.Message}");
    return 2;
}
var replyTimeout = TimeSpan.FromSeconds(30);

var stop = new CancellationTokenSource();
using var onInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Cancel(); });
using var onTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Cancel(); });

var listener = new HttpListener();
listener.Prefixes.Add($"http://{wsUri.Host}:{wsUri.Port}/");
listener.Start();
Out($"Azores stand-in listening on http://{wsUri.Host}:{wsUri.Port}/ (WebSocket {wsUri.AbsolutePath}, POST /send)");

WebSocket? plugin = null;                     // the latest accepted socket
var sendLock = new SemaphoreSlim(1, 1);       // one SendAsync at a time on the socket
var waiting = new List<(string Key, TaskCompletionSource<string> Reply)>();

var stopped = Task.Delay(Timeout.Infinite, stop.Token).ContinueWith(_ => { });
while (true)
{
    var next = listener.GetContextAsync();
    if (await Task.WhenAny(next, stopped) != next) break;
    HttpListenerContext ctx;
    try { ctx = await next; }
    catch (HttpListenerException) { break; }
    _ = Task.Run(() => Handle(ctx));
}

// Close the plug-in's socket with a handshake (its receive loop sees the close) before exiting.
var last = plugin;
if (last is { State: WebSocketState.Open })
{
    try
    {
        using var t = new CancellationTokenSource(TimeSpan.FromSeconds(2));
        await last.CloseOutputAsync(WebSocketCloseStatus.EndpointUnavailable, "service stopping", t.Token);
        for (var i = 0; i < 20 && ReferenceEquals(plugin, last); i++) await Task.Delay(100);
    }
    catch { }
}
listener.Stop();
Out("Azores stand-in stopped");
return 0;

async Task Handle(HttpListenerContext ctx)
{
    var req = ctx.Request;
    var res = ctx.Response;
    try
    {
        if (req.IsWebSocketRequest)
        {
            if (req.Url?.AbsolutePath != wsUri.AbsolutePath) { Answer(res, 404, "no WebSocket here"); return; }
            if (req.Headers[authName] != authValue)
            {
                Out($"rejected WebSocket from {req.RemoteEndPoint}: missing or wrong {authName}");
                Answer(res, 401, "unauthorized");
                return;
            }
            var ws = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
            plugin = ws;
            Out($"plug-in connected from {req.RemoteEndPoint}");
            await Receive(ws);
            Out($"plug-in disconnected ({ws.State}{(ws.CloseStatus is { } s ? ", " + s : "")})");
            if (ReferenceEquals(plugin, ws)) plugin = null;
            ws.Dispose();
        }
        else if (req.Url?.AbsolutePath == "/send")
        {
            if (req.HttpMethod != "POST") { Answer(res, 405, "POST only"); return; }
            using var reader = new StreamReader(req.InputStream, Encoding.UTF8);
            var body = await reader.ReadToEndAsync();
            await Send(body, res);
        }
        else
        {
            Answer(res, 404, "not found");
        }
    }
    catch (Exception e)
    {
        Out($"error: {e.GetType().Name}: {e.Message}");
        try { Answer(res, 500, e.Message); } catch { }
    }
}

async Task Send(string body, HttpListenerResponse res)
{
    string? key;
    try
    {
        using var doc = JsonDocument.Parse(body);
        key = doc.RootElement.TryGetProperty("idempotencyKey", out var k) ? k.ToString() : null;
    }
    catch (JsonException e) { Answer(res, 400, "body is not JSON: " + e.Message); return; }
    if (string.IsNullOrEmpty(key)) { Answer(res, 400, "request has no idempotencyKey"); return; }

    var ws = plugin;
    if (ws is not { State: WebSocketState.Open }) { Answer(res, 503, "no plug-in connected"); return; }

    var waiter = (Key: key, Reply: new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously));
    lock (waiting) waiting.Add(waiter);
    try
    {
        Out($"-> {OneLine(body)}");
        await sendLock.WaitAsync();
        try { await ws.SendAsync(Encoding.UTF8.GetBytes(body), WebSocketMessageType.Text, true, CancellationToken.None); }
        finally { sendLock.Release(); }

        var done = await Task.WhenAny(waiter.Reply.Task, Task.Delay(replyTimeout, stop.Token));
        if (done == waiter.Reply.Task) Answer(res, 200, waiter.Reply.Task.Result, "application/json");
        else Answer(res, 504, $"no reply with id {key} within {replyTimeout.TotalSeconds} s");
    }
    catch (Exception e) when (e is WebSocketException or ObjectDisposedException)
    {
        Answer(res, 503, "plug-in connection lost: " + e.Message);
    }
    finally
    {
        lock (waiting) waiting.Remove(waiter);
    }
}

async Task Receive(WebSocket ws)
{
    var buffer = new byte[16384];
    var message = new MemoryStream();
    try
    {
        while (ws.State is WebSocketState.Open or WebSocketState.CloseSent)
        {
            var r = await ws.ReceiveAsync(buffer, CancellationToken.None);
            if (r.MessageType == WebSocketMessageType.Close)
            {
                if (ws.State == WebSocketState.CloseReceived)
                    await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                break;
            }
            message.Write(buffer, 0, r.Count);
            if (!r.EndOfMessage) continue;
            var text = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
            message.SetLength(0);
            if (r.MessageType != WebSocketMessageType.Text) continue;
            Out($"<- {OneLine(text)}");
            Deliver(text);
        }
    }
    catch (Exception e) when (e is WebSocketException or HttpListenerException or IOException)
    {
    }
}

// A reply is a message with an id and no method; it goes to the oldest /send waiting for that key.
void Deliver(string text)
{
    string? id;
    try
    {
        using var doc = JsonDocument.Parse(text);
        var root = doc.RootElement;
        if (root.ValueKind != JsonValueKind.Object || root.TryGetProperty("method", out _)) return;
        if (!root.TryGetProperty("id", out var idElement)) return;
        id = idElement.ToString();
    }
    catch (JsonException) { return; }
    lock (waiting)
    {
        var i = waiting.FindIndex(w => w.Key == id && !w.Reply.Task.IsCompleted);
        if (i >= 0) waiting[i].Reply.TrySetResult(text);
    }
}

static void Answer(HttpListenerResponse res, int status, string text, string type = "text/plain")
{
    var bytes = Encoding.UTF8.GetBytes(text);
    res.StatusCode = status;
    res.ContentType = type + "; charset=utf-8";
    res.ContentLength64 = bytes.Length;
    res.OutputStream.Write(bytes);
    res.Close();
}

static string OneLine(string s) => s.Replace("\r", "").Replace("\n", " ");

static void Out(string line)
{
    lock (Console.Out)
    {
        Console.Out.WriteLine(line);
        Console.Out.Flush();
    }
}

static Dictionary<string, string> ReadSettings(string path)
{
    var section = XDocument.Load(path).Root?.Element("applicationSettings")
        ?.Element("Brarovo.Front.Api.PrideNix.Properties.Settings")
        ?? throw new InvalidOperationException(
            $"{path} has no applicationSettings/Brarovo.Front.Api.PrideNix.Properties.Settings");
    return section.Elements("setting")
        .Where(s => s.Attribute("name") != null)
        .ToDictionary(s => (string)s.Attribute("name")!, s => ((string?)s.Element("value") ?? "").Trim());
}
