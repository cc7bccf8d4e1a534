/*
 * Tests IniFile against a SetUp.ini in a fresh temporary folder: typed values with fallbacks,
 * listing the sections and keys of a hand-written file, appending to that file, and deleting keys
 * and sections. xUnit creates a new instance for each test, so each test gets its own folder,
 * which Dispose removes with its contents.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using App.Utilities;
using Xunit;

namespace App.Tests
{
    public class IniFileTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly IniFile ini;

        public IniFileTests()
        {
            Directory.CreateDirectory(folder);
            ini = new IniFile(Path.Combine(folder, "SetUp.ini"));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ValuesRoundTripWithDefaults()
        {
            Assert.True(ini.WriteString("INFO", "Version", "1.0.1"));
            ini.WriteInt("INFO", "Count", 42);
            ini.WriteBool("Other", "On", true);
            ini.WriteString("Other", "Bad", "abc");
            ini.WriteString("Other", "Name", "中文名称");

            // A lowercase section and an uppercase key still find the value, so lookups ignore
            // case.
            Assert.Equal("1.0.1", ini.ReadString("info", "VERSION"));
            Assert.Equal("中文名称", ini.ReadString("Other", "Name"));
            Assert.Equal(42, ini.ReadInt("INFO", "Count", 0));
            Assert.True(ini.ReadBool("Other", "On", false));
            Assert.Equal("none", ini.ReadString("INFO", "Missing", "none"));
            Assert.Equal(7, ini.ReadInt("INFO", "Missing", 7));
            // A stored value that is not a number, abc, yields the default 7.
            Assert.Equal(7, ini.ReadInt("Other", "Bad", 7));
            Assert.True(ini.ReadBool("Other", "Missing", true));
        }

        [Fact]
        public void ListsSectionsAndKeys()
        {
            StringCollection names = new StringCollection();
            ini.ReadSections(names);
            Assert.Equal(new[] { "INFO" }, Strings(names));

            // The file is replaced by text with a byte order mark, a comment, spaces around one
            // equals sign, a value containing one, and a line without any.
            File.WriteAllText(Path.Combine(folder, "SetUp.ini"), "\uFEFF; comment\r\n[INFO]\r\nVersion = 1.0.0\r\nName=a=b\r\njunk\r\n\r\n[Other]\r\nKey=x\r\n");
            ini.ReadSections(names);
            Assert.Equal(new[] { "INFO", "Other" }, Strings(names));
            ini.ReadKeys("INFO", names);
            // The junk line and the comment are not listed as keys, and the reused collection is
            // refilled rather than appended to.
            Assert.Equal(new[] { "Version", "Name" }, Strings(names));
            NameValueCollection values = new NameValueCollection();
            ini.ReadSectionValues("INFO", values);
            // Keys split at the first equals sign and both sides are trimmed, so Name reads as
            // a=b.
            Assert.Equal("1.0.0", values["Version"]);
            Assert.Equal("a=b", values["Name"]);
            Assert.True(ini.KeyExists("Other", "Key"));
            Assert.False(ini.KeyExists("Other", "Version"));

            ini.WriteString("INFO", "New", "n");
            // The new key goes after the last line of INFO, before the blank line, and every other
            // byte, byte order mark included, stays as it was.
            Assert.Equal("\uFEFF; comment\r\n[INFO]\r\nVersion = 1.0.0\r\nName=a=b\r\njunk\r\nNew=n\r\n\r\n[Other]\r\nKey=x\r\n", Encoding.UTF8.GetString(File.ReadAllBytes(Path.Combine(folder, "SetUp.ini"))));
        }

        [Fact]
        public void DeletesKeysAndSections()
        {
            ini.WriteString("INFO", "Version", "1.0.0");
            ini.WriteString("INFO", "Name", "a");
            ini.WriteString("Other", "Key", "x");

            ini.DeleteKey("INFO", "Name");
            Assert.False(ini.KeyExists("INFO", "Name"));
            Assert.True(ini.KeyExists("INFO", "Version"));

            Assert.True(ini.DeleteSection("Other"));
            StringCollection names = new StringCollection();
            ini.ReadSections(names);
            Assert.Equal(new[] { "INFO" }, Strings(names));
        }

        private static string[] Strings(StringCollection values)
        {
            string[] result = new string[values.Count];
            values.CopyTo(result, 0);
            return result;
        }
    }
}
