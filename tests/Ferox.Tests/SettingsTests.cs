/*
 * Reads each AskMelvinixSettings property under a config file written for that one case, checking
 * the value and its fallback. It covers Effort, MaxGridRows, Model and ApiKey, with the
 * environment variable as ApiKey's second source. Read does all the setup and returns the value as
 * text, or null.
 */
using System;
using System.IO;
using System.Security;
using RalneRa;
using Xunit;

namespace Ferox.Tests
{
    /// <summary>
    /// AskMelvinixSettings: each value read from the config file, with its fallbacks. Mono caches
    /// appSettings for the life of an application domain, so each read runs in a new domain over
    /// its own config file.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// Writes a temporary config holding the single key, or no key when value is null, with the
        /// value escaped for XML. It then reads the property inside a fresh domain built on that
        /// file.
        /// </summary>
        private static string Read(string property, string key, string value)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            File.WriteAllText(file, "<?xml version=\"1.0\"?><configuration><appSettings>"
                + (value == null ? "" : "<add key=\"" + key + "\" value=\"" + SecurityElement.Escape(value) + "\" />")
                + "</appSettings></configuration>");
            // The new domain keeps the test's base directory so it loads the same assemblies.
            AppDomain domain = AppDomain.CreateDomain("settings", null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = file });
            try
            {
                // The property name and the result cross between domains as domain data, which the
                // static callback reads and sets.
                domain.SetData("property", property);
                domain.DoCallBack(ReadInDomain);
                return (string)domain.GetData("result");
            }
            finally
            {
                // Runs whether or not the read throws, so neither the domain nor the temporary
                // file is left behind.
                AppDomain.Unload(domain);
                File.Delete(file);
            }
        }

        private static void ReadInDomain()
        {
            object value = typeof(AskMelvinixSettings).GetProperty((string)AppDomain.CurrentDomain.GetData("property")).GetValue(null);
            // The value crosses back as a string, or as null when the property is null.
            AppDomain.CurrentDomain.SetData("result", value?.ToString());
        }

        [Fact]
        public void EffortIsLoweredAndAnUnknownOrMissingOneIsHigh()
        {
            Assert.Equal("max", Read("Effort", "AskMelvinix.Effort", " MAX "));
            // A value outside the accepted set and a missing key both give "high".
            Assert.Equal("high", Read("Effort", "AskMelvinix.Effort", "extreme"));
            Assert.Equal("high", Read("Effort", "AskMelvinix.Effort", null));
        }

        [Fact]
        public void MaxGridRowsIsCappedAndABadValueGivesTheDefault()
        {
            // 80000 is over the cap and gives 50000, while 0 and a non-number below both give the
            // default 5000.
            Assert.Equal("50000", Read("MaxGridRows", "AskMelvinix.MaxGridRows", "80000"));
            Assert.Equal("200", Read("MaxGridRows", "AskMelvinix.MaxGridRows", "200"));
            Assert.Equal("5000", Read("MaxGridRows", "AskMelvinix.MaxGridRows", "0"));
            Assert.Equal("5000", Read("MaxGridRows", "AskMelvinix.MaxGridRows", "many"));
        }

        [Fact]
        public void ModelIsTrimmedAndBlankGivesTheDefault()
        {
            Assert.Equal("claude-test", Read("Model", "AskMelvinix.Model", " claude-test "));
            Assert.Equal(AskMelvinixSettings.DefaultModel, Read("Model", "AskMelvinix.Model", " "));
        }

        [Fact]
        public void ApiKeyComesFromTheConfigFileThenTheEnvironmentElseNull()
        {
            // The variable is saved here and restored in finally. The new domain runs in this
            // process, so it sees the value set here.
            string env = Environment.GetEnvironmentVariable("ANTHROPIC_API_KEY");
            try
            {
                Environment.SetEnvironmentVariable("ANTHROPIC_API_KEY", "from-env");
                Assert.Equal("from-file", Read("ApiKey", "AskMelvinix.ApiKey", " from-file "));
                Assert.Equal("from-env", Read("ApiKey", "AskMelvinix.ApiKey", ""));
                Environment.SetEnvironmentVariable("ANTHROPIC_API_KEY", " ");
                // A whitespace-only variable counts as absent, so with an empty file value the key
                // is null.
                Assert.Null(Read("ApiKey", "AskMelvinix.ApiKey", ""));
            }
            finally
            {
                Environment.SetEnvironmentVariable("ANTHROPIC_API_KEY", env);
            }
        }
    }
}
