/*
 * Tests IniControl reads and writes in a temporary folder unique to each test instance. xUnit
 * makes one instance per test and calls Dispose afterwards, which deletes the folder.
 */
using System;
using System.IO;
using TelroLia.Utils;
using Xunit;

namespace TelroLia.Tests
{
    /// <summary>
    /// The language code store: App startup reads and writes the code through IniControl.
    /// </summary>
    public class IniControlTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "TelroLiaTests", Guid.NewGuid().ToString());

        public void Dispose()
        {
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        [Fact]
        public void WrittenCodeIsReadBackAndMissingFileOrKeyGivesDefault()
        {
            string path = Path.Combine(_folder, "MuseTree", "BriveriaMuseTree.ini");

            // Nothing exists under the folder yet, so this read meets a missing file. The write
            // below must then create both the MuseTree folder and the file.
            Assert.Equal("", new IniControl(path).IniReadStringValue("Language", "Code", ""));

            new IniControl(path).IniWriteValue("Language", "Code", "de");

            IniControl reader = new IniControl(path);
            Assert.Equal("de", reader.IniReadStringValue("Language", "Code", ""));
            Assert.Equal("none", reader.IniReadStringValue("Language", "Theme", "none"));
            Assert.Equal("none", reader.IniReadStringValue("Window", "Code", "none"));
        }

        [Fact]
        public void WriteReplacesKeyIgnoringCaseAndKeepsOtherSections()
        {
            Directory.CreateDirectory(_folder);
            string path = Path.Combine(_folder, "settings.ini");
            File.WriteAllLines(path, new[] { "[language]", "code=en", "", "[Window]", "Width=560" });

            IniControl ini = new IniControl(path);
            ini.IniWriteValue("Language", "Code", "fr");
            ini.IniWriteValue("Language", "Region", "ch");

            // The header keeps its lowercase spelling. The key, matched case-insensitively, is
            // rewritten with the caller's spelling Code. The new Region key goes after it, ahead
            // of the blank line that ends the section.
            Assert.Equal(new[] { "[language]", "Code=fr", "Region=ch", "", "[Window]", "Width=560" }, File.ReadAllLines(path));
            Assert.Equal("fr", new IniControl(path).IniReadStringValue("LANGUAGE", "CODE", ""));
        }
    }
}
