using Proxy.Mono.Utility;
using Xunit;

namespace Phs.Tests
{
    /// <summary>
    /// The Mac agent's command line (027): a switch takes the next word as its value, or what follows
    /// '=' or ':' in the same word.
    /// </summary>
    public class CommandLineTests
    {
        [Fact]
        public void SwitchValuesComeFromTheNextWordOrAfterEqualsOrColon()
        {
            var cmdline = new CommandLine(new[] { "-ver", "10", "--debug=3", "-wc:https://server.example.test:8443/", "-registerURL" });
            Assert.Equal("10", cmdline["ver"]);
            Assert.Equal("3", cmdline["debug"]);
            Assert.Equal("https://server.example.test:8443/", cmdline["wc"]);
            Assert.Equal("true", cmdline["registerURL"]);
        }
    }
}
