/*
 * Logs the bot in with a token from BotToken.txt and waits forever. Each incoming ! or
 * mention-prefixed message is routed to the command modules found in the entry assembly.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Discord;
using Discord.Commands;
using Discord.Net.Rest;
using Discord.WebSocket;
using Microsoft.Extensions.DependencyInjection;

namespace SpeedrunsEssentialDiscordBot
{
    class Program
    {
        /// <summary>
        /// Read when Program is constructed, so a missing file throws before the bot starts; the
        /// token is taken from the second line.
        /// </summary>
        private string[] fileLines = File.ReadAllLines("BotToken.txt");
        private DiscordSocketClient _client;
        private CommandService _commands;
        public IServiceProvider _services;

        static void Main(string[] args) => new Program().RunBotAsync().GetAwaiter().GetResult();

        // Tasks

        public async Task RunBotAsync()
        {
            // The MessageContent intent lets the bot read message text for prefix parsing, and
            // setting DISCORD_API_URL redirects REST calls to another base URL.
            _client = new DiscordSocketClient(new DiscordSocketConfig
            {
                GatewayIntents = GatewayIntents.AllUnprivileged | GatewayIntents.MessageContent,
                RestClientProvider = url => DefaultRestClientProvider.Instance(Environment.GetEnvironmentVariable("DISCORD_API_URL") ?? url)
            });
            _commands = new CommandService();
            _services = new ServiceCollection()
                .AddSingleton(_client)
                .AddSingleton(_commands)
                .BuildServiceProvider();

            string botToken = fileLines[1];

            _client.Log += Log;

            await RegisterCommandsAsync();

            await _client.LoginAsync(TokenType.Bot, botToken);

            await _client.StartAsync();

            // Never completes, keeping Main blocked while the client runs.
            await Task.Delay(-1);
        }

        private Task Log(LogMessage arg)
        {
            Console.WriteLine(arg);
            return Task.CompletedTask;
        }

        public async Task RegisterCommandsAsync()
        {
            _client.MessageReceived += HandleCommandAsync;

            await _commands.AddModulesAsync(System.Reflection.Assembly.GetEntryAssembly(), _services);

        }

        // Command Handler
        private async Task HandleCommandAsync(SocketMessage arg)
        {
            var message = arg as SocketUserMessage;
            // Messages that are not user messages, and messages from bots, including this one, are
            // ignored.
            if (message == null || message.Author.IsBot) return;

            int argPos = 0;

            if (message.HasStringPrefix("!", ref argPos) ||
                message.HasMentionPrefix(_client.CurrentUser, ref argPos))
            {
                var context = new SocketCommandContext(_client, message);

                // argPos now points just past the prefix, for example 1 for !regions, so parsing
                // starts at the command name.
                var result = await _commands.ExecuteAsync(context, argPos, _services);

                if (!result.IsSuccess)
                {
                    // Failures such as unknown commands are only written to the console; the user
                    // gets no reply.
                    Console.WriteLine(result.ErrorReason);
                }
            }
        }
    }
}
