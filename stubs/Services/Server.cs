// Stand-in of the game's server (GameServices.php, GPGS_Avatars/) and of the ad service (more_games).
// Players are kept in memory per gameId; the ads come from ads.json and images/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public class Player
{
    public string name;
    public int score;
    public bool claimed;
}

public static class Server
{
    static readonly Dictionary<string, Dictionary<string, Player>> games = new Dictionary<string, Dictionary<string, Player>>();
    static readonly Dictionary<string, byte[]> avatars = new Dictionary<string, byte[]>();
    public static readonly Dictionary<string, int> Clicks = new Dictionary<string, int>();

    static void Main(string[] args)
    {
        var app = Start(args.Length > 0 ? args[0] : "http://127.0.0.1:5080");
        Console.WriteLine("Game services and ad service stand-in on " + string.Join(", ", app.Urls));
        app.WaitForShutdown();
    }

    // Starts serving on the url (port 0: a free one); the app's Urls say where.
    public static WebApplication Start(string url)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();
        app.Urls.Add(url);
        var files = AppContext.BaseDirectory;
        var ads = JsonDocument.Parse(File.ReadAllText(Path.Combine(files, "ads.json"))).RootElement;

        app.MapPost("/GameServices.php", (HttpRequest request) =>
        {
            var form = request.Form;
            string id = form["fbId"];
            lock (games)
            {
                if (!games.TryGetValue(form["gameId"], out var players)) games[form["gameId"]] = players = new Dictionary<string, Player>();
                var player = string.IsNullOrEmpty(id) ? null : players.GetValueOrDefault(id);
                int Rank(Player p) => 1 + players.Values.Count(other => other.score > p.score);
                switch ((string)form["action"])
                {
                    case "login":
                        if (string.IsNullOrEmpty(id)) return Results.Json(new { status = false });
                        players[id] = player ?? new Player();
                        players[id].name = form["name"];
                        return Results.Json(new { status = true });
                    case "updatescore":
                        if (player == null) return Results.Json(new { status = false });
                        player.score = Math.Max(player.score, int.Parse(form["Score"]));
                        return Results.Json(new { status = true });
                    case "uploadavatar":
                        if (player == null) return Results.Json(new { status = false });
                        avatars[id] = Convert.FromBase64String(form["avatar"]);
                        return Results.Json(new { status = true });
                    case "gettopplayers":
                        return Results.Json(players.OrderByDescending(p => p.Value.score).Take(int.Parse(form["limit"]))
                            .Select(p => new { id = p.Key, name = p.Value.name, score = p.Value.score }));
                    case "getme":
                        return Results.Json(player == null ? new object[0] : new[] { new { score = player.score, rank = Rank(player) } });
                    case "getremainingtime":
                        var now = DateTime.UtcNow;
                        var left = now.Date.AddDays(7 - ((int)now.DayOfWeek + 6) % 7) - now;
                        return Results.Json(new { Days = left.Days, Hours = left.Hours, Minutes = left.Minutes, Seconds = left.Seconds });
                    case "isclaimed":
                        return Results.Json(player == null ? new object[0] : new[] { new { reward_claimed = player.claimed ? 1 : 0, rank = Rank(player) } });
                    case "claim":
                        if (player == null) return Results.Json(new object[0]);
                        var given = !player.claimed;
                        player.claimed = true;
                        return Results.Json(new { status = given });
                }
                return Results.BadRequest();
            }
        });

        app.MapGet("/GPGS_Avatars/{id}.png", (string id) =>
        {
            lock (games) return avatars.TryGetValue(id, out var png) ? Results.File(png, "image/png") : Results.NotFound();
        });

        // The lists come wrapped in one more pair of brackets, which the game cuts off.
        app.MapGet("/more_games", (HttpRequest request) =>
            Results.Text("[" + ads.GetProperty(request.Query["action"] == "interstitial" ? "interstitials" : "icons").GetRawText() + "]", "application/json"));

        app.MapGet("/more_games/images/{file}", (string file) => Results.File(Path.Combine(files, "images", Path.GetFileName(file)), "image/png"));

        app.MapPost("/more_games", (HttpRequest request) =>
        {
            var form = request.Form;
            if (form["action"] != "ad_clicked") return Results.BadRequest();
            int count;
            lock (Clicks) count = Clicks[form["slug"]] = Clicks.GetValueOrDefault(form["slug"]) + 1;
            Console.WriteLine("ad clicked: " + form["slug"] + " from " + form["bundle_id"] + " on " + form["platform"] + " (" + count + ")");
            return Results.Ok();
        });

        app.StartAsync().Wait();
        return app;
    }
}
