// Stand-in for the outside reservation service: holds reservations in memory, loaded from a JSON file, and
// answers the calls the plug-in's client makes (auth, search, get, update, basket) over HttpListener.
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SevenRoomsApi;

public sealed class StandInServer : IDisposable
{
    private readonly HttpListener _listener = new HttpListener();
    private readonly List<JObject> _reservations;
    private readonly HashSet<string> _tokens = new HashSet<string>();
    private readonly string _clientId;
    private readonly string _clientSecret;
    private readonly int _pageSize;

    public StandInServer(string url, string dataPath, string clientId, string clientSecret, int pageSize = int.MaxValue)
    {
        Url = url;
        _reservations = JArray.Parse(File.ReadAllText(dataPath)).Cast<JObject>().ToList();
        _clientId = clientId;
        _clientSecret = clientSecret;
        _pageSize = pageSize;
        _listener.Prefixes.Add(url);
        _listener.Start();
        Task.Run(Serve);
    }

    public string Url { get; }

    /// <summary>The baskets received, in order.</summary>
    public List<JObject> Baskets { get; } = new List<JObject>();

    public static StandInServer StartOnFreePort(string dataPath, string clientId, string clientSecret, int pageSize = int.MaxValue)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return new StandInServer($"http://127.0.0.1:{port}/", dataPath, clientId, clientSecret, pageSize);
    }

    public void Dispose() => _listener.Close();

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }

            try
            {
                Handle(context.Request, context.Response);
            }
            catch (Exception ex)
            {
                Reply(context.Response, 500, null, ex.Message);
            }
        }
    }

    private void Handle(HttpListenerRequest request, HttpListenerResponse response)
    {
        Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery}");
        var body = new StreamReader(request.InputStream).ReadToEnd();
        var path = request.Url.AbsolutePath.Trim('/').Split('/');
        var post = request.HttpMethod == "POST";

        if (post && path is ["auth"])
        {
            var form = HttpUtility.ParseQueryString(body);
            if (form["client_id"] != _clientId || form["client_secret"] != _clientSecret)
            {
                Reply(response, 401, null, "Invalid client credentials");
                return;
            }

            var token = Guid.NewGuid().ToString("N");
            _tokens.Add(token);
            Reply(response, 200, new JObject { ["token"] = token });
            return;
        }

        if (!_tokens.Contains(request.Headers["Authorization"] ?? ""))
        {
            Reply(response, 401, null, "Missing or unknown token");
            return;
        }

        switch (path)
        {
            case ["reservations"] when !post:
                Search(response, HttpUtility.ParseQueryString(request.Url.Query));
                break;
            case ["reservations", var id]:
                var reservation = _reservations.FirstOrDefault(r => (string)r["id"] == id);
                if (reservation == null)
                    Reply(response, 404, null, $"Reservation {id} not found");
                else
                {
                    if (post)
                        Update(reservation, HttpUtility.ParseQueryString(body));
                    Reply(response, 200, reservation);
                }
                break;
            case ["venues", _, "webhooks", _, "basket", "updates"] when post:
                var basket = JObject.Parse(body);
                Baskets.Add(basket);
                Console.WriteLine("Basket: " + basket.ToString(Formatting.None));
                Reply(response, 200, null);
                break;
            default:
                Reply(response, 404, null, "Not found");
                break;
        }
    }

    private void Search(HttpListenerResponse response, NameValueCollection query)
    {
        bool AtLeast(JObject r, string field, string min) => min == null || string.CompareOrdinal((string)r[field], min) >= 0;
        var matches = _reservations.Where(r => (string)r["venue_id"] == query["venue_id"]
            && AtLeast(r, "updated", query["updated_since"])
            && AtLeast(r, "date", query["from_date"])
            && (query["to_date"] == null || string.CompareOrdinal((string)r["date"], query["to_date"]) <= 0)).ToList();

        var start = int.Parse(query["cursor"] ?? "0");
        var size = Math.Min(int.Parse(query["limit"] ?? "400"), _pageSize);
        Reply(response, 200, new JObject
        {
            ["results"] = new JArray(matches.Skip(start).Take(size).Select(r => r.DeepClone())),
            ["cursor"] = start + size < matches.Count ? (start + size).ToString() : null
        });
    }

    private static void Update(JObject reservation, NameValueCollection form)
    {
        string[] List(string value) => value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        if (form["status"] != null)
            reservation["status"] = form["status"];
        if (form["table_numbers"] != null)
            reservation["table_numbers"] = new JArray(List(form["table_numbers"]));

        var checks = ((reservation["check_numbers"] as JArray)?.Values<string>() ?? []).ToList();
        checks.AddRange(List(form["add_check_numbers"] ?? "").Except(checks));
        checks.RemoveAll(c => List(form["remove_check_numbers"] ?? "").Contains(c));
        reservation["check_numbers"] = new JArray(checks);
        reservation["updated"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss");
    }

    private static void Reply(HttpListenerResponse response, int status, JToken data, string message = null)
    {
        var body = message == null
            ? new JObject { ["status"] = status, ["data"] = data }
            : new JObject { ["status"] = status, ["msg"] = message };
        var bytes = System.Text.Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
        response.StatusCode = status;
        response.ContentType = "application/json";
        response.OutputStream.Write(bytes);
        response.Close();
    }
}
