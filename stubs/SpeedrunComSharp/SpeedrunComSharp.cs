// A replacement for the SpeedrunComSharp library (not on NuGet) with the members this bot calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;

namespace SpeedrunComSharp
{
    public class SpeedrunComClient
    {
        /// <summary>
        /// SpeedrunComSharp always calls speedrun.com's API, while this stub lets
        /// SPEEDRUNCOM_API_URL redirect it.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient
        {
            BaseAddress = new Uri(Environment.GetEnvironmentVariable("SPEEDRUNCOM_API_URL") ?? "https://www.speedrun.com/api/v1/"),
            DefaultRequestHeaders = { { "User-Agent", "SpeedrunsEssentialDiscordBot" } }
        };

        public GamesClient Games { get; } = new GamesClient();

        internal static JsonNode Get(string path) => JsonNode.Parse(_http.GetStringAsync(path).Result)["data"];
    }

    public class GamesClient
    {
        public Game SearchGame(string name)
        {
            var _game = SpeedrunComClient.Get($"games?name={Uri.EscapeDataString(name)}&max=1&embed=categories,platforms,regions").AsArray().FirstOrDefault();
            return _game == null ? null : new Game(
                (string)_game["names"]["international"],
                _game["categories"]["data"].AsArray().Select(category => new Category((string)category["name"], $"leaderboards/{_game["id"]}/category/{category["id"]}?top=1&embed=players,platforms,regions")).ToList(),
                _game["platforms"]["data"].AsArray().Select(platform => new Platform((string)platform["name"])).ToList(),
                _game["regions"]["data"].AsArray().Select(region => new Region((string)region["name"])).ToList());
        }
    }

    public record Game(string Name, IList<Category> Categories, IList<Platform> Platforms, IList<Region> Regions);

    public class Category(string name, string leaderboard)
    {
        public string Name => name;

        public Record WorldRecord
        {
            get
            {
                var _board = SpeedrunComClient.Get(leaderboard);
                var _run = _board["runs"].AsArray().FirstOrDefault()?["run"];
                var _player = _board["players"]["data"].AsArray().FirstOrDefault();
                string Named(string kind) => (string)_board[$"{kind}s"]["data"].AsArray().FirstOrDefault(item => (string)item["id"] == (string)_run["system"][kind])?["name"];
                return _run == null ? null : new Record(
                    new RunTimes(TimeSpan.FromSeconds((double)_run["times"]["primary_t"])),
                    new Player((string)(_player["names"]?["international"] ?? _player["name"])),
                    new Platform(Named("platform")),
                    new Region(Named("region")),
                    new Uri((string)_run["weblink"]));
            }
        }
    }

    public record Record(RunTimes Times, Player Player, Platform Platform, Region Region, Uri WebLink);

    public record RunTimes(TimeSpan? Primary);

    public record Player(string Name);

    public record Platform(string Name);

    public record Region(string Name);
}
