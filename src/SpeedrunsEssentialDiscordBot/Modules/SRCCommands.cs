/*
 * Handles the speedrun.com lookup commands. Each call creates a new SpeedrunComClient and searches
 * for the game by the text the user typed. It then replies with either a short error message or a
 * red embed built from the game's data, and no state is kept between calls.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Discord;
using Discord.Commands;
using SpeedrunComSharp;
using Game = SpeedrunComSharp.Game;

namespace SpeedrunsEssentialDiscordBot.Modules
{
    public class SRCCommands : ModuleBase<SocketCommandContext>
    {
        // SRC COMMANDS
        [Command("worldrecord")]
        public async Task WorldRecordAsync(string game, string categoryName)
        {
            // The command service splits arguments on spaces, so a game or category name that
            // contains spaces must be quoted.
            var _wrEmbedBuilder = new EmbedBuilder();
            Game _game = new SpeedrunComClient().Games.SearchGame(game);
            // The null-conditional chain yields null in three cases: no game found, no category
            // whose name equals categoryName exactly (case-sensitive), or a category without a
            // world record; all three get the same reply.
            Record _gameWorldRecord = _game?.Categories.FirstOrDefault(category => category.Name == categoryName)?.WorldRecord;

            if (_gameWorldRecord == null)
            {
                await ReplyAsync("No world record found.");
                return;
            }

            // A missing platform or region is shown as None rather than left empty.
            _wrEmbedBuilder.WithTitle($"World Record For: " + _game.Name + " " + categoryName)
                .AddField($"WR Time: ", _gameWorldRecord.Times.Primary )
                .AddField($"Runner: ", _gameWorldRecord.Player.Name, false)
                .AddField($"Platform: ", _gameWorldRecord.Platform?.Name ?? "None")
                .AddField($"Region: ", _gameWorldRecord.Region?.Name ?? "None")
                .AddField($"Web Link: ", _gameWorldRecord.WebLink)
                .WithColor(Discord.Color.Red);

            await ReplyAsync("", false, _wrEmbedBuilder.Build());
        }

        [Command("categories")]
        public async Task CategoriesAsync(string game)
        {
            var _categoryListBuilder = new EmbedBuilder();
            
            Game _game = new SpeedrunComClient().Games.SearchGame(game);

            if (_game == null)
            {
                await ReplyAsync("No game found.");
                return;
            }

            string _listOfCategories = "";

            // Each name is appended after a newline, so categories Any% and 100% give
            // "\nAny%\n100%"; categories with a null name are skipped.
            foreach(Category _category in _game.Categories)
            {
                if (_category.Name != null)
                {
                    _listOfCategories = _listOfCategories + Environment.NewLine + $"{_category.Name}";
                }
            }

            // The title echoes the user's search text rather than the matched game's name, and an
            // empty list is passed as the field value unchanged.
            _categoryListBuilder.WithTitle($"{game}")
                .AddField($"Categories: ", _listOfCategories, false)
                .WithColor(Discord.Color.Red);

            await ReplyAsync("", false, _categoryListBuilder.Build());
        }

        [Command("platforms")]
        public async Task PlatformsAsync(string game)
        {
            var _platformListBuilder = new EmbedBuilder();

            Game _game = new SpeedrunComClient().Games.SearchGame(game);

            if (_game == null)
            {
                await ReplyAsync("No game found.");
                return;
            }

            string _listOfPlatform = "";

            foreach (Platform _platform in _game.Platforms)
            {
                if (_platform.Name != null)
                {
                    _listOfPlatform = _listOfPlatform + Environment.NewLine + $"{_platform.Name}";
                }
            }

            // An empty string after the loop means no named platforms, so the field shows None;
            // regions below use the same fallback.
            _platformListBuilder.WithTitle($"{_game.Name}")
                .AddField($"Platforms: ", _listOfPlatform == "" ? "None" : _listOfPlatform, false)
                .WithColor(Discord.Color.Red);

            await ReplyAsync("", false, _platformListBuilder.Build());
        }

        [Command("regions")]
        public async Task RegionsAsync(string game)
        {
            var _regionListBuilder = new EmbedBuilder();

            Game _game = new SpeedrunComClient().Games.SearchGame(game);

            if (_game == null)
            {
                await ReplyAsync("No game found.");
                return;
            }

            string _listOfRegion = "";

            foreach (Region _region in _game.Regions)
            {
                if (_region.Name != null)
                {
                    _listOfRegion = _listOfRegion + Environment.NewLine + $"{_region.Name}";
                }

            }

            _regionListBuilder.WithTitle($"{_game.Name}")
                .AddField($"Regions: ", _listOfRegion == "" ? "None" : _listOfRegion, false)
                .WithColor(Discord.Color.Red);

            await ReplyAsync("", false, _regionListBuilder.Build());
        }
    }
}
