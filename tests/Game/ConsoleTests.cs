/*
 * Drives ConsoleManager.ProcessCommand directly. Without a BuildConfig, every input, help
 * included, returns Command not found. Once a console-enabled BuildConfig is written into the
 * private _buildConfig field by reflection, help answers, but blank input is still refused.
 */
using Configuration;
using Console;
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    [Collection("Engine")]
    public class ConsoleTests
    {
        [Fact]
        public void HelpNeedsTheConsoleEnabledAndReadsQuotedTokens()
        {
            try
            {
                var console = new GameObject("Console").AddComponent<ConsoleManager>();
                Assert.Equal("Command not found", console.ProcessCommand("help"));

                var buildConfig = ScriptableObject.CreateInstance<BuildConfig>();
                buildConfig.SetConsoleEnabled(true);
                typeof(ConsoleManager).GetField("_buildConfig", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .SetValue(console, buildConfig);

                Assert.StartsWith("hp - ", console.ProcessCommand("help 'hp'"));
                // Inside single quotes a doubled quote stands for one quote, so 'it''s' is read as
                // the single token it's, and that is the name reported as unknown.
                Assert.Equal("No such command: it's", console.ProcessCommand("help 'it''s'"));
                Assert.StartsWith("Available commands: animate, attack, bot,", console.ProcessCommand("help"));
                Assert.Equal("Command not found", console.ProcessCommand("   "));
            }
            finally
            {
                PlayerLoop.Reset();
            }
        }
    }
}
