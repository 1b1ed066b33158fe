// Online shop API stand-in (not the shop's API): an HTTP server on 127.0.0.1 that answers each POST with 200
// and records it, one line each: method, path, api-key and body, tab-separated, in the record file.
// Usage: dotnet OnlineServiceApi.dll [port] [recordFile]
using System.Net;

namespace OnlineServiceApi
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            var recordFile = args.Length > 1 ? args[1] : "/tmp/online-api.log";
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Console.WriteLine("Online API stand-in on http://127.0.0.1:{0}/, recording to {1}", port, recordFile);
            while (true)
            {
                var context = listener.GetContext();
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    var line = string.Join("\t", context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.Headers["api-key"], reader.ReadToEnd().Replace("\n", " "));
                    File.AppendAllText(recordFile, line + Environment.NewLine);
                }
                context.Response.StatusCode = context.Request.HttpMethod == "POST" ? 200 : 405;
                context.Response.Close();
            }
        }
    }
}
