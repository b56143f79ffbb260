// A replacement for the SpeedrunComSharp library (not on NuGet) with the members this bot calls: it reads
// speedrun.com's REST API v1, or the base URL that the environment variable SPEEDRUNCOM_API_URL gives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;

namespace SpeedrunComSharp
{
    public class SpeedrunComClient
    {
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
            return _game == null ? null : new Game
            {
                Name = (string)_game["names"]["international"],
                Categories = _game["categories"]["data"].AsArray().Select(category => new Category
                {
                    Name = (string)category["name"],
                    Leaderboard = $"leaderboards/{_game["id"]}/category/{category["id"]}?top=1&embed=players,platforms,regions"
                }).ToList(),
                Platforms = _game["platforms"]["data"].AsArray().Select(platform => new Platform { Name = (string)platform["name"] }).ToList(),
                Regions = _game["regions"]["data"].AsArray().Select(region => new Region { Name = (string)region["name"] }).ToList()
            };
        }
    }

    public class Game
    {
        public string Name { get; set; }
        public IList<Category> Categories { get; set; }
        public IList<Platform> Platforms { get; set; }
        public IList<Region> Regions { get; set; }
    }

    public class Category
    {
        internal string Leaderboard;

        public string Name { get; set; }

        public Record WorldRecord
        {
            get
            {
                var _board = SpeedrunComClient.Get(Leaderboard);
                var _run = _board["runs"].AsArray().FirstOrDefault()?["run"];
                if (_run == null)
                {
                    return null;
                }

                var _player = _board["players"]["data"][0];
                return new Record
                {
                    Times = new RunTimes { Primary = TimeSpan.FromSeconds((double)_run["times"]["primary_t"]) },
                    Player = new Player { Name = (string)(_player["names"]?["international"] ?? _player["name"]) },
                    Platform = _board["platforms"]["data"].AsArray().Where(platform => (string)platform["id"] == (string)_run["system"]["platform"]).Select(platform => new Platform { Name = (string)platform["name"] }).FirstOrDefault(),
                    Region = _board["regions"]["data"].AsArray().Where(region => (string)region["id"] == (string)_run["system"]["region"]).Select(region => new Region { Name = (string)region["name"] }).FirstOrDefault(),
                    WebLink = new Uri((string)_run["weblink"])
                };
            }
        }
    }

    public class Record
    {
        public RunTimes Times { get; set; }
        public Player Player { get; set; }
        public Platform Platform { get; set; }
        public Region Region { get; set; }
        public Uri WebLink { get; set; }
    }

    public class RunTimes
    {
        public TimeSpan? Primary { get; set; }
    }

    public class Player
    {
        public string Name { get; set; }
    }

    public class Platform
    {
        public string Name { get; set; }

        public override string ToString() => Name;
    }

    public class Region
    {
        public string Name { get; set; }

        public override string ToString() => Name;
    }
}
