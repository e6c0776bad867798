// Stand-in for the app's server: takes the positions that PosService posts, prints them, and
// answers whether the operator has put that device under warning ("warn ID" / "clear ID").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

var warned = new HashSet<string>();
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
listener.Start();
Console.WriteLine($"listening on http://127.0.0.1:{args[0]}/");
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        var words = line.Trim().Split(' ', 2);
        lock (warned)
        {
            if (words[0] == "warn" && words.Length > 1) warned.Add(words[1]);
            else if (words[0] == "clear" && words.Length > 1) warned.Remove(words[1]);
        }
    }
}) { IsBackground = true }.Start();
while (true)
{
    var context = listener.GetContext();
    var request = context.Request;
    if (request.HttpMethod != "POST" || request.Url.AbsolutePath != "/api/position")
    {
        context.Response.StatusCode = 404;
        context.Response.Close();
        continue;
    }
    var device = request.QueryString["device"] ?? "";
    var body = JObject.Load(new JsonTextReader(new StreamReader(request.InputStream)) { DateParseHandling = DateParseHandling.None });
    foreach (var position in body["coordinates"] as JArray ?? new JArray())
        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}",
            device, (double)position["lon"], (double)position["lat"], (string)position["time"]));
    bool warning;
    lock (warned)
        warning = warned.Contains(device);
    var answer = Encoding.UTF8.GetBytes(warning ? "true" : "false");
    context.Response.ContentType = "application/json";
    context.Response.OutputStream.Write(answer);
    context.Response.Close();
}
