// A stand-in for Discord (a login, and POST /say, which sends the bot a user's message and returns its reply)
// and a small working speedrun.com REST API v1 over the data below.
using System.Net.WebSockets;
using System.Text.Json;
using System.Text.Json.Nodes;

var data = JsonNode.Parse("""
{"games":[{"id":"tww","abbreviation":"twwhd","names":{"international":"The Legend of Zelda: The Wind Waker HD"},
  "categories":{"data":[{"id":"any","name":"Any%"},{"id":"all","name":"100%"}]},
  "platforms":{"data":[{"id":"wiiu","name":"Wii U"},{"id":"pc","name":"PC"}]},
  "regions":{"data":[{"id":"usa","name":"USA / NTSC"},{"id":"jpn","name":"JPN / NTSC"},{"id":"eur","name":"EUR / PAL"}]}},
  {"id":"celeste","names":{"international":"Celeste"},"categories":{"data":[{"id":"c","name":"Any%"}]},"platforms":{"data":[]},"regions":{"data":[]}}],
"runs":[{"category":"any","players":[{"rel":"guest","name":"Tetra"}],"times":{"primary_t":3940.5},"system":{"platform":"pc","region":"jpn"},"weblink":"https://www.speedrun.com/twwhd/run/y2"},
  {"category":"all","players":[{"rel":"user","id":"linker","names":{"international":"Linker"}}],"times":{"primary_t":17003},"system":{"platform":"wiiu","region":null},"weblink":"https://www.speedrun.com/twwhd/run/y3"}]}
""");
var bot = new { id = "100", username = "Speedrun-Essentials", bot = true };
WebSocket gateway = null;
TaskCompletionSource<string> reply = null;
var sequence = 1;

var app = WebApplication.Create(args);
app.UseWebSockets();

Task Send(object payload) => gateway.SendAsync(JsonSerializer.SerializeToUtf8Bytes(payload), WebSocketMessageType.Text, true, default);
object Data(IEnumerable<JsonNode> items) => new { data = items };

app.MapGet("/api/v10/gateway/bot", (HttpRequest request) => new { url = $"ws://{request.Host}/gateway" });

app.Map("/gateway", async (HttpContext context) =>
{
    gateway = await context.WebSockets.AcceptWebSocketAsync();
    // Discord sends a real heartbeat interval and acknowledges each heartbeat with op 11. This
    // stub sets int.MaxValue and answers only op 2 (Identify), replying with READY.
    await Send(new { op = 10, d = new { heartbeat_interval = int.MaxValue } });
    var buffer = new byte[65536];
    WebSocketReceiveResult received;
    while ((received = await gateway.ReceiveAsync(buffer, default)).MessageType != WebSocketMessageType.Close)
    {
        if ((int)JsonNode.Parse(buffer.AsSpan(0, received.Count))["op"] == 2)
        {
            await Send(new { op = 0, t = "READY", s = 1, d = new { user = bot, session_id = "1", guilds = new object[0], private_channels = new object[0] } });
        }
    }
});

app.MapPost("/say", async (HttpRequest request) =>
{
    reply = new TaskCompletionSource<string>();
    await Send(new { op = 0, t = "MESSAGE_CREATE", s = ++sequence, d = new { id = $"{sequence}", channel_id = "200", content = await new StreamReader(request.Body).ReadToEndAsync(), author = new { id = "300", username = "runner" }, timestamp = DateTime.UtcNow } });
    return await Task.WhenAny(reply.Task, Task.Delay(5000)) == reply.Task ? Results.Content(reply.Task.Result, "application/json") : Results.NoContent();
});

app.MapPost("/api/v10/channels/{channel}/messages", async (string channel, HttpRequest request) =>
{
    var posted = await JsonNode.ParseAsync(request.Body);
    var message = JsonSerializer.Serialize(new { id = $"1{sequence}", channel_id = channel, content = posted["content"], embeds = posted["embeds"], author = bot, timestamp = DateTime.UtcNow });
    reply.TrySetResult(message);
    return message;
});

// Unlike speedrun.com, this ignores the max and embed parameters. It returns every game whose name
// contains the text or whose abbreviation equals it, with categories, platforms and regions always
// inlined.
app.MapGet("/api/v1/games", (string name) => Data(data["games"].AsArray().Where(game =>
    game["names"]["international"].ToString().ToLower().Contains(name.ToLower()) || (string)game["abbreviation"] == name.ToLower())));

app.MapGet("/api/v1/leaderboards/{game}/category/{category}", (string game, string category, int top) =>
{
    // Runs are picked by category id alone, whatever the game, and they lack the place field that
    // speedrun.com includes.
    var runs = data["runs"].AsArray().Where(run => (string)run["category"] == category).OrderBy(run => (double)run["times"]["primary_t"]).Take(top).ToList();
    var embedded = data["games"].AsArray().First(item => (string)item["id"] == game);
    object Named(string name) => Data(embedded[$"{name}s"]["data"].AsArray().Where(item => runs.Any(run => (string)run["system"][name] == (string)item["id"])));
    return new { data = new { runs = runs.Select(run => new { run }), players = Data(runs.SelectMany(run => run["players"].AsArray())), platforms = Named("platform"), regions = Named("region") } };
});

app.Run();
