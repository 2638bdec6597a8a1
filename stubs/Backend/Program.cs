// Back end replacement (stand-in for the servers of the video-rental service that cannot be had): web service on 443, heartbeat on 8443, media host and connectivity probe on 80, all on 127.0.0.1.
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.AspNetCore.Http.Features;

namespace MelnoDex.Backend;

public static class Program
{
    // Asked for by Silverlight when not running with elevated trust.
    private const string AccessPolicy = "<?xml version=\"1.0\" encoding=\"utf-8\"?><access-policy><cross-domain-access><policy><allow-from http-request-headers=\"*\">"
        + "<domain uri=\"http://*\"/><domain uri=\"https://*\"/></allow-from><grant-to><resource path=\"/\" include-subpaths=\"true\"/></grant-to></policy></cross-domain-access></access-policy>";

    private static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) is { Length: > 0 } value ? value : fallback;

    public static void Main(string[] args)
    {
        var state = Setting("MELNODEX_BACKEND_STATE", Path.Combine(Path.GetTempPath(), "melnodex-backend"));
        var dataPath = Setting("MELNODEX_BACKEND_DATA", Path.Combine(state, "data.json"));
        var store = new Store(Path.Combine(AppContext.BaseDirectory, "data.json"), dataPath);
        var certificate = X509Certificate2.CreateFromPemFile(Path.Combine(state, "localhost.crt"), Path.Combine(state, "localhost.key"));
        var heartBeat = new HeartBeat(store);
        var webService = new WebService(store, heartBeat);
        var media = new Media(store);

        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            kestrel.Listen(IPAddress.Loopback, 80);
            kestrel.Listen(IPAddress.Loopback, 443, listen => listen.UseHttps(certificate));
            kestrel.Listen(IPAddress.Loopback, 8443, listen => listen.UseHttps(certificate));
        });
        var app = builder.Build();
        app.Run(async context =>
        {
            var request = context.Request;
            var path = request.Path.Value ?? "/";
            var port = context.Connection.LocalPort;
            IResult result = Results.NotFound();
            var note = "";
            if (path.Equals("/clientaccesspolicy.xml", StringComparison.OrdinalIgnoreCase))
                result = Results.Text(AccessPolicy, "text/xml", Encoding.UTF8);
            else if (port == 443)
            {
                var pairs = request.Query.Select(q => (q.Key, q.Value.ToString()));
                if (request.HasFormContentType)
                    pairs = pairs.Concat((await request.ReadFormAsync()).Select(f => (f.Key, f.Value.ToString())));
                var values = Arguments(pairs);
                System.Xml.Linq.XElement answer;
                lock (store)
                {
                    answer = webService.Execute(path.Trim('/'), values);
                    if (answer != null && WebService.Changes(path.Trim('/')))
                        store.Save();
                }
                if (answer != null)
                    result = Results.Text("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + answer, "text/xml", Encoding.UTF8);
                note = string.Join(" ", values.Select(v => v.Key + "=" + (v.Value.Length > 40 ? v.Value[..40] + "…" : v.Value)));
            }
            else if (port == 8443)
            {
                // The raw target keeps %2F inside values: each segment is unescaped once.
                var segments = context.Features.Get<IHttpRequestFeature>().RawTarget.Split('?')[0].Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
                var values = Arguments(Enumerable.Range(0, Math.Max(0, segments.Length - 1) / 2).Select(i => (segments[1 + 2 * i], segments[2 + 2 * i])));
                string header, status;
                lock (store)
                {
                    header = heartBeat.Execute(segments.FirstOrDefault() ?? "", values, request.Headers[HeartBeat.HeaderName], DateTime.Now, out status);
                    if (header != null)
                        store.Save();
                }
                if (header != null)
                {
                    context.Response.Headers[HeartBeat.HeaderName] = header;
                    result = Results.Text(status, "text/plain");
                }
                note = status;
            }
            else if (path.Equals("/ncsi.txt", StringComparison.OrdinalIgnoreCase))
                result = Results.Text("Microsoft NCSI", "text/plain");
            else if (media.Find(path, request.Host.Host) is { } file)
            {
                // HEAD gives Content-Length and Last-Modified; Range gives 206 + Content-Range (end clamped).
                result = Results.Bytes(file.Bytes, file.ContentType, lastModified: new DateTimeOffset(store.Data.Media.LastModified, TimeSpan.Zero), enableRangeProcessing: true);
                note = request.Headers.Range.ToString();
            }
            await result.ExecuteAsync(context);
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {port} {request.Method} {path} {context.Response.StatusCode} {note}");
        });
        Console.WriteLine("MelnoDex back end replacement, data: " + dataPath);
        app.Run();
    }

    // Keys trimmed of spaces and underscores: the client sends "id_movie " (id_movie%20).
    private static Dictionary<string, string> Arguments(IEnumerable<(string Key, string Value)> pairs)
    {
        var result = new Dictionary<string, string>();
        foreach (var (key, value) in pairs)
            result[key.Trim().TrimEnd('_')] = value ?? "";
        return result;
    }
}
