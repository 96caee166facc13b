// Stand-in for the relay server and the helper's console: keeps hosts by ID, prints what they send;
// a line "ID MDP" on input sends "appel MDP" to that host.
using System.Collections.Concurrent;
using System.Net;
using System.Net.WebSockets;
using System.Text;

var hotes = new ConcurrentDictionary<string, WebSocket>();
var http = new HttpListener();
http.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
http.Start();
_ = Task.Run(async () =>
{
    for (string? l; (l = Console.ReadLine()) != null;)
    {
        var p = l.Split(' ', 2);
        if (p.Length == 2 && hotes.TryGetValue(p[0], out var ws))
            await ws.SendAsync(Encoding.UTF8.GetBytes("appel " + p[1]), WebSocketMessageType.Text, true, default);
        else Console.WriteLine($"{p[0]} : absent");
    }
});
while (true)
{
    var ctx = await http.GetContextAsync();
    _ = Task.Run(async () =>
    {
        var ws = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
        var b = new byte[4096];
        var id = "?";
        try
        {
            for (WebSocketReceiveResult r; (r = await ws.ReceiveAsync(b, default)).MessageType != WebSocketMessageType.Close;)
            {
                var m = Encoding.UTF8.GetString(b, 0, r.Count);
                if (m.StartsWith("hote ")) hotes[id = m.Split(' ')[^1]] = ws;
                Console.WriteLine($"{id} : {m}");
            }
        }
        catch { }
        hotes.TryRemove(KeyValuePair.Create(id, ws));
    });
}
