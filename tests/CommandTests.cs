/*
 * Starts the stub server and the bot as child processes, sends chat lines through the stub's /say
 * endpoint and checks the reply text. BotFixture points both API addresses at the stub and waits
 * for the bot before any test runs. xUnit builds that fixture once for CommandTests and disposes
 * it at the end, which ends both processes.
 */
using System.Diagnostics;
using Xunit;

namespace SpeedrunsEssentialDiscordBot.Tests
{
    public class BotFixture : IDisposable
    {
        private readonly Process[] _processes;

        public BotFixture()
        {
            string _folder = AppContext.BaseDirectory;
            File.WriteAllLines(_folder + "BotToken.txt", new[] { "", "MTAw.YWJj.abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUV" });
            // Child processes inherit these variables, so they must be set before the processes
            // start.
            Environment.SetEnvironmentVariable("DISCORD_API_URL", "http://127.0.0.1:5080/api/v10/");
            Environment.SetEnvironmentVariable("SPEEDRUNCOM_API_URL", "http://127.0.0.1:5080/api/v1/");
            _processes = new[] { "stubs/Server --urls http://127.0.0.1:5080", "src/SpeedrunsEssentialDiscordBot" }
                .Select(project => Process.Start(new ProcessStartInfo("dotnet", $"run --no-build --project {_folder}../../../../{project}") { WorkingDirectory = _folder }))
                .ToArray();
            // A faulted request while the stub is not yet listening counts as an empty reply. So
            // does the stub's empty answer when the bot stays silent for five seconds. Up to 60
            // tries are made, one second apart.
            for (int _try = 0; _try < 60 && CommandTests.Say("!commands").ContinueWith(say => say.IsFaulted ? "" : say.Result).Result == ""; _try++)
            {
                Thread.Sleep(1000);
            }
        }

        public void Dispose()
        {
            foreach (Process _process in _processes)
            {
                _process.Kill(true);
            }
        }
    }

    public class CommandTests : IClassFixture<BotFixture>
    {
        private static readonly HttpClient _http = new HttpClient();

        public static async Task<string> Say(string message) => await (await _http.PostAsync("http://127.0.0.1:5080/say", new StringContent(message))).Content.ReadAsStringAsync();

        [Theory]
        [InlineData("!commands", "- worldrecord [Game_Name] [Category_Name]", "!worldrecord TWWHD Any%")]
        [InlineData("!worldrecord TWWHD Any%", "01:05:40.5", "Tetra", "PC", "JPN / NTSC", "https://www.speedrun.com/twwhd/run/y2")]
        [InlineData("!categories TWWHD", "Any%\\n100%")]
        [InlineData("!platforms TWWHD", "Wii U\\nPC")]
        [InlineData("!regions TWWHD", "USA / NTSC\\nJPN / NTSC\\nEUR / PAL")]
        [InlineData("<@100> categories TWWHD", "Any%\\n100%")]
        [InlineData("!worldrecord Doom Any%", "No world record")]
        [InlineData("!worldrecord TWWHD any%", "No world record")]
        [InlineData("!worldrecord Celeste Any%", "No world record")]
        [InlineData("!worldrecord TWWHD 100%", "None")]
        [InlineData("!regions Celeste", "None")]
        [InlineData("!regions Doom", "No game")]
        public async Task AnswersWithEmbed(string message, params string[] expected)
        {
            string _reply = await Say(message);
            // The \\n in the data is a backslash followed by n, because newlines appear escaped in
            // the JSON reply.
            Assert.All(expected, text => Assert.Contains(text, _reply));
        }

        [Fact]
        public async Task IgnoresCommandMissingItsParameter()
        {
            // An empty body is the stub's no-content answer, meaning the bot posted nothing within
            // five seconds.
            Assert.Equal("", await Say("!worldrecord TWWHD"));
        }
    }
}
