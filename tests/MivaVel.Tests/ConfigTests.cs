/*
 * Round-trips a settings file through ConfigurationData: the test writes a file, reads values,
 * changes two entries, writes the file back and reads a fresh instance from the same path. The
 * asserts show that section and key lookups ignore case.
 */
using System.IO;
using ConfigLib;
using Xunit;

namespace MivaVel.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void SettingsAreReadSetWrittenAndReadBack()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "[Window]\nWidth = 800\n<Notes = first\nsecond\n>\n[Run]\nOpenWith=Sweeper:1\n");

            var config = new ConfigurationData(path);
            Assert.Equal(800, config.GetInt("WINDOW", "width", 0));
            // The two lines inside the < > block come back as one value joined by a carriage
            // return, not a newline.
            Assert.Equal("first\rsecond", config.GetString("window", "Notes", ""));

            config.SetInt("WINDOW", "Width", 1024);
            config.SetString("OPTIONS", "Symbol", "EURUSD");
            Assert.True(config.WriteConfiguration());

            var again = new ConfigurationData(path);
            Assert.Equal(1024, again.GetInt("WINDOW", "Width", 0));
            // OPTIONS had no section in the file, so writing must add one for this value to read
            // back.
            Assert.Equal("EURUSD", again.GetString("OPTIONS", "Symbol", null));
            Assert.Equal("first\rsecond", again.GetString("WINDOW", "Notes", ""));
            Assert.Equal("Sweeper:1", again.GetString("RUN", "OpenWith", ""));
            File.Delete(path);
        }
    }
}
