// Small working replacement of the nav web service that DataService calls: a console program on
// HttpListener, bound to 127.0.0.1. POST /Prod and the deprecated POST /api/wsFlyWrap/, each with
// method and arg1… form-encoded in the body, go to one dispatch of the four methods; users and
// waypoints come from users.txt and waypoints.txt beside it. Replies are the XML as a JSON string
// literal, and a failure is a JSON string holding "_error_ " and the reason.
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Web;

namespace NavService;

public static class Service
{
    // Web-view entries by ID: the e-mail that created each, and the PLOG request stored with it.
    static readonly ConcurrentDictionary<string, string[]> entries = new();

    public static void Main(string[] args)
    {
        HttpListener listener = Start(args.Length > 0 ? int.Parse(args[0]) : 5080);
        Console.WriteLine("Nav service stand-in listening on " + listener.Prefixes.First());
        Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                _ = Task.Run(() => Answer(context));
            }
        });
        return listener;
    }

    static void Answer(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        string reply;
        try
        {
            string call = request.HttpMethod + " " + request.Url.AbsolutePath.TrimEnd('/');
            if (call != "POST /Prod" && call != "POST /api/wsFlyWrap")
            {
                throw new ArgumentException("no such resource: " + call);
            }
            var fields = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
            reply = Dispatch(fields["method"], fields["arg1"], fields["arg2"], fields["arg3"]);
        }
        catch (Exception ex)
        {
            reply = "_error_ " + ex.Message;
        }
        byte[] body = Encoding.UTF8.GetBytes("\"" + reply.Replace("\"", "\\\"") + "\"");
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(body);
        context.Response.Close();
    }

    static string Dispatch(string method, string arg1, string arg2, string arg3)
    {
        switch (method)
        {
            case "VALIDATEFLYUSER":
                string[] user = Rows("users.txt").FirstOrDefault(u => (Same(u[0], arg1) || Same(u[1], arg1)) && u[2] == arg2);
                return user == null ? "<Success IsUser=\"0\"/>" : $"<Success IsUser=\"1\" UserName=\"{user[0]}\" UserEmail=\"{user[1]}\"/>";
            case "GETROUTESTRINGTRIPLETS":
                // Public waypoints, and those owned by this user
                var waypoints = Rows("waypoints.txt").Where(w => w.Length == 3 || Same(w[3], arg1)).ToList();
                var triplets = (arg2 ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(id =>
                    waypoints.FirstOrDefault(w => Same(w[0], id)) ?? throw new ArgumentException("unknown waypoint " + id));
                return "<Success ROUTE=\"" + string.Join(",", triplets.Select(w => "{" + w[0] + "," + w[1] + "," + w[2] + "}")) + "\"/>";
            case "CREATENEWWEBVIEWENTRY":
                string newId = Guid.NewGuid().ToString();
                entries[newId] = new[] { arg1, null };
                return $"<Success ID=\"{newId}\"/>";
            case "REQUESTPLOGFORWEBVIEW":
                if (!entries.TryGetValue(arg1 ?? "", out string[] entry) || entry[0] != arg2)
                {
                    throw new ArgumentException("no web-view entry " + arg1 + " for " + arg2);
                }
                // "route; parameters", the parameters being NAME=VALUE items separated by spaces
                string plogRequest = Uri.UnescapeDataString(arg3 ?? "");
                int split = plogRequest.IndexOf("; ");
                foreach (string item in split < 0 ? [] : plogRequest.Substring(split + 2).Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    if (item.IndexOf('=') < 1 || item.EndsWith('='))
                    {
                        throw new ArgumentException("parameter is not NAME=VALUE: " + item);
                    }
                }
                entry[1] = plogRequest;
                return $"<Success ID=\"{arg1}\"/>";
            default:
                throw new ArgumentException("unknown method " + method);
        }
    }

    static IEnumerable<string[]> Rows(string file) =>
        File.ReadLines(Path.Combine(AppContext.BaseDirectory, file)).Where(l => l.Trim() != "" && !l.StartsWith('#'))
            .Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries));

    static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
}
