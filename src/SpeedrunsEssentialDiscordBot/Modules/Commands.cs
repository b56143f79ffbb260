/*
 * Replies to !commands with one red embed. The embed's single field lists every command with its
 * argument order and one example, made by joining a fixed string array.
 */
using System;
using System.Threading.Tasks;
using Discord;
using Discord.Commands;
using SpeedrunComSharp;

namespace SpeedrunsEssentialDiscordBot.Modules
{
    public class Commands : ModuleBase<SocketCommandContext>
    {
        [Command("commands")]
        public async Task CommandsAsync()
        {
            var _commandListBuilder = new EmbedBuilder();
            string[] _arrayOfCommands = new string[] { "- commands", "- worldrecord [Game_Name] [Category_Name]", "- categories [Game_Name]","- platforms [Game_Name]", "- regions [Game_Name]","", "Example Command:", "!worldrecord TWWHD Any%" };
            string _listingOfCommands = "";

            foreach (string _commandString in _arrayOfCommands)
            {
                // Each entry gets a leading newline, so the field begins with a blank line, and
                // the empty entry leaves a gap before the example lines.
                _listingOfCommands = _listingOfCommands + Environment.NewLine + $"{_commandString}";
            }

            _commandListBuilder.WithTitle($"Speedrun-Essentials Commands")
                .AddField($"Command Prefix: !", $"{_listingOfCommands}", false)
                .WithColor(Discord.Color.Red)
                .WithFooter(footer => { footer.Text = "Bot made by SampleUser#0000"; });

            await ReplyAsync("", false, _commandListBuilder.Build());

        }
    }
}
