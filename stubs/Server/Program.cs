// Stand-in for the game server: minimal API (state in memory, saved to a file) on 127.0.0.1 serving the /api/... routes src/Core's Api builds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

var port = Environment.GetEnvironmentVariable("FREETHEFRUIT_SERVER_PORT") ?? "5080";
var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
// Field names go out exactly as declared (the game's models: lowercase, CampaignStatus PascalCase).
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();
app.Urls.Add("http://127.0.0.1:" + port);
var gate = new object();
// Kept in server.json in the data folder (FREETHEFRUIT_DATA), so players outlive a restart.
var store = Path.Combine(Environment.GetEnvironmentVariable("FREETHEFRUIT_DATA") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FreeTheFruit"), "server.json");
var storeOptions = new JsonSerializerOptions { IncludeFields = true };
var state = File.Exists(store) ? JsonSerializer.Deserialize<State>(File.ReadAllText(store), storeOptions) : new State();
var players = state.players;
var passwords = state.passwords;
var tokens = state.tokens;
var entries = state.entries;
var coupons = state.coupons;

app.Use(async (ctx, next) =>
{
    await next();
    if (ctx.Request.Method != "GET")
    {
        lock (gate)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(store));
            File.WriteAllText(store, JsonSerializer.Serialize(state, storeOptions));
        }
    }
    Console.WriteLine($"[Server] {ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}");
});

var ttl = (int)TimeSpan.FromDays(14).TotalSeconds;
var iso = (DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);

// The player of the token sent raw in the Authorization header (as Api.UrlWithToken sends it), or null.
Player Auth(HttpContext ctx)
{
    var key = ctx.Request.Headers.Authorization.ToString();
    return tokens.TryGetValue(key, out var t) && t.expires > DateTime.UtcNow ? players.First(p => p.id == t.userId) : null;
}

// A board sums each player's recorded fruit since `from` (before `to`), highest first, ranked 1..n.
List<Score> Board(string name)
{
    var now = DateTime.UtcNow;
    var monday = now.Date.AddDays(-(((int)now.DayOfWeek + 6) % 7));
    var (from, to) = name switch
    {
        "alltime" => (DateTime.MinValue, DateTime.MaxValue),
        "thisweek" => (monday, DateTime.MaxValue),
        "lastweek" => (monday.AddDays(-7), monday),
        _ => (DateTime.MaxValue, DateTime.MaxValue)
    };
    return entries.Where(e => e.at >= from && e.at < to).GroupBy(e => e.playerId)
        .Select(g => (p: players.First(p => p.id == g.Key), total: g.Sum(e => e.score)))
        .OrderByDescending(x => x.total).ThenBy(x => x.p.id)
        .Select((x, i) => new Score(i + 1, x.p.firstName, x.total, x.p.firstName ?? "Player " + x.p.id, x.p.facebookId, x.p.id)).ToList();
}

// A coupon's status follows its dates: redeemed once redeemed, expired once past expiry, else claimed.
Prize Current(Prize c)
{
    c.status = c.redeemed != null ? "redeemed" : DateTime.Parse(c.expires, CultureInfo.InvariantCulture).ToUniversalTime() < DateTime.UtcNow ? "expired" : "claimed";
    return c;
}

var api = app.MapGroup("/api");

api.MapPost("/players", (Credentials b) =>
{
    lock (gate)
    {
        if (string.IsNullOrEmpty(b.username) || string.IsNullOrEmpty(b.password) || players.Any(p => p.username == b.username))
        {
            return Results.StatusCode(422);
        }
        var player = new Player { id = players.Count + 1, username = b.username, email = b.email, status = "active" };
        players.Add(player);
        passwords[player.id] = b.password;
        return Results.Ok(player);
    }
});

api.MapPost("/players/login", (Credentials b) =>
{
    lock (gate)
    {
        var player = players.FirstOrDefault(p => p.username == b.username);
        if (player == null || passwords[player.id] != b.password)
        {
            return Results.StatusCode(401);
        }
        var now = DateTime.UtcNow;
        var id = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
        tokens[id] = new Token(player.id, now.AddSeconds(ttl));
        return Results.Ok(new { id, ttl, created = iso(now), userId = player.id });
    }
});

api.MapPost("/players/logout", (HttpContext ctx) =>
{
    lock (gate)
    {
        return Auth(ctx) != null && tokens.Remove(ctx.Request.Headers.Authorization.ToString()) ? Results.NoContent() : Results.StatusCode(401);
    }
});

api.MapGet("/players/status", (HttpContext ctx) =>
{
    lock (gate)
    {
        var player = Auth(ctx);
        return player != null ? Results.Ok(player) : Results.StatusCode(401);
    }
});

// updateAlert is true when FREETHEFRUIT_MIN_VERSION is set and the sent version is below it.
api.MapPost("/players/version", (HttpContext ctx, VersionBody b) =>
{
    lock (gate)
    {
        var player = Auth(ctx);
        if (player == null)
        {
            return Results.StatusCode(401);
        }
        player.deviceName = b.deviceName;
        var min = Environment.GetEnvironmentVariable("FREETHEFRUIT_MIN_VERSION");
        return Results.Ok(new { updateAlert = min != null && b.version < double.Parse(min, CultureInfo.InvariantCulture) });
    }
});

// A facebookId already held by another player answers with that player (the game then logs in as it);
// otherwise the details are stored on the caller.
api.MapPost("/players/facebook", (HttpContext ctx, FacebookBody b) =>
{
    lock (gate)
    {
        var player = Auth(ctx);
        if (player == null)
        {
            return Results.StatusCode(401);
        }
        var owner = players.FirstOrDefault(p => p.facebookId == b.facebookId && p.id != player.id);
        if (owner != null)
        {
            return Results.Ok(owner);
        }
        (player.facebookId, player.firstName, player.lastName, player.email, player.deviceName) = (b.facebookId, b.firstName, b.lastName, b.email, b.deviceName);
        return Results.Ok(player);
    }
});

api.MapPost("/players/score", (HttpContext ctx, ScoreBody b) =>
{
    lock (gate)
    {
        var player = Auth(ctx);
        if (player == null)
        {
            return Results.StatusCode(401);
        }
        entries.Add((player.id, b.score, DateTime.UtcNow));
        return Results.Ok(Board("alltime").First(s => s.playerId == player.id));
    }
});

// Blend rule: under 10 fruit wins nothing ({"id":0}, not recorded, the game keeps its fruit); 10-49 wins
// "$1 Off Any Zesty", 50-199 "$5 Zesty", 200+ "Free Zesty". A win records the score on the boards and a
// coupon valid for 7 days.
api.MapPost("/players/blend", (HttpContext ctx, int score) =>
{
    lock (gate)
    {
        var player = Auth(ctx);
        if (player == null)
        {
            return Results.StatusCode(401);
        }
        if (score < 10)
        {
            return Results.Ok(new { id = 0 });
        }
        var (type, programid, name) = score >= 200 ? ("free-original", "990051", "Free Zesty") : score >= 50 ? ("discount", "990076", "$5 Zesty") : ("discount", "990073", "$1 Off Any Zesty");
        var id = coupons.Count + 1;
        var prize = new Prize { id = id, name = name, programid = programid, type = type, barcode = $"FTF{programid}{id:D6}", status = "claimed", expires = iso(DateTime.UtcNow.AddDays(7)) };
        coupons.Add((player.id, prize));
        entries.Add((player.id, score, DateTime.UtcNow));
        return Results.Ok(prize);
    }
});

// Redeems one of the caller's claimed coupons: 404 if not the caller's, 409 if already redeemed or expired.
api.MapPost("/players/redeem", (HttpContext ctx, int prize) =>
{
    lock (gate)
    {
        var player = Auth(ctx);
        if (player == null)
        {
            return Results.StatusCode(401);
        }
        var c = coupons.FirstOrDefault(x => x.playerId == player.id && x.prize.id == prize).prize;
        if (c == null)
        {
            return Results.StatusCode(404);
        }
        if (Current(c).status != "claimed")
        {
            return Results.StatusCode(409);
        }
        c.redeemed = iso(DateTime.UtcNow);
        return Results.Ok(Current(c));
    }
});

api.MapGet("/players/{id:int}/coupons", (HttpContext ctx, int id) =>
{
    lock (gate)
    {
        var player = Auth(ctx);
        return player == null || player.id != id ? Results.StatusCode(401) : Results.Ok(coupons.Where(x => x.playerId == id).Select(x => Current(x.prize)).ToList());
    }
});

// The caller's row on the named board with its neighbours above and below; [] when not on it.
api.MapGet("/players/ranking", (HttpContext ctx, string leaderboard) =>
{
    lock (gate)
    {
        var player = Auth(ctx);
        if (player == null)
        {
            return Results.StatusCode(401);
        }
        if (leaderboard != "alltime" && leaderboard != "thisweek" && leaderboard != "lastweek")
        {
            return Results.StatusCode(400);
        }
        var board = Board(leaderboard);
        var at = board.FindIndex(s => s.playerId == player.id);
        return Results.Ok(at < 0 ? new List<Score>() : board.Skip(Math.Max(0, at - 1)).Take(at == 0 ? 2 : 3).ToList());
    }
});

// Top ten of each board.
foreach (var name in new[] { "alltime", "thisweek", "lastweek" })
{
    api.MapGet("/leaderboard/" + name, () =>
    {
        lock (gate)
        {
            return Board(name).Take(10).ToList();
        }
    });
}

// FREETHEFRUIT_CAMPAIGN_CLOSED=1 closes the campaign (the game then scores instead of blending) and coupons.
api.MapGet("/leaderboard/campaign", () =>
{
    var closed = Environment.GetEnvironmentVariable("FREETHEFRUIT_CAMPAIGN_CLOSED") == "1";
    return new { ServerTime = iso(DateTime.UtcNow), CampaignClosed = closed, CouponsClosed = closed };
});

await app.StartAsync();
Console.WriteLine("[Server] listening on http://127.0.0.1:" + port);
await app.WaitForShutdownAsync();

class State
{
    public List<Player> players = new List<Player>();
    public Dictionary<int, string> passwords = new Dictionary<int, string>();
    public Dictionary<string, Token> tokens = new Dictionary<string, Token>();
    public List<(int playerId, int score, DateTime at)> entries = new List<(int, int, DateTime)>();
    public List<(int playerId, Prize prize)> coupons = new List<(int, Prize)>();
}

class Player
{
    public int id { get; set; }
    public string username { get; set; }
    public string email { get; set; }
    public string firstName { get; set; }
    public string lastName { get; set; }
    public string facebookId { get; set; }
    public string deviceName { get; set; }
    public string deviceTokenId { get; set; }
    public string status { get; set; }
}

class Prize
{
    public int id { get; set; }
    public string name { get; set; }
    public string programid { get; set; }
    public string type { get; set; }
    public string barcode { get; set; }
    public string status { get; set; }
    public string expires { get; set; }
    public string redeemed { get; set; }
}

record Score(int rank, string firstName, int score, string name, string facebookid, int playerId);
record Token(int userId, DateTime expires);
record Credentials(string username, string password, string email);
record VersionBody(double version, string deviceName, string deviceId);
record FacebookBody(string facebookId, string firstName, string lastName, string email, string deviceName);
record ScoreBody(int score);
