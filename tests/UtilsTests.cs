/*
 * Checks the Utils helpers against real files. Each test works in its own GUID-named temporary
 * folder, so tests never share files. The counter tests do not create that folder themselves,
 * while the debug and logger tests create it before writing.
 */
using System;
using System.IO;
using System.Xml;
using NetAppUtils;
using Paessler.Config;
using Xunit;

namespace NetAppUtils.Tests
{
    public class UtilsTests
    {
        private static string TempFolder()
        {
            // The trailing separator matters because callers append file names to the folder by
            // plain concatenation.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;
        }

        [Fact]
        public void FindCounterHistoryCreatesThenReopensTheFile()
        {
            var folder = TempFolder();
            Utils.findCounterHistory(folder, "s1").AddCounter("a", "1");
            var doc = new XmlDocument();
            // The history file is named after the sensor name plus ".xml", and its root element is
            // Counters.
            doc.Load(folder + "s1.xml");
            Assert.Equal("Counters", doc.DocumentElement.Name);
            Assert.True(Utils.findCounterHistory(folder, "s1").CounterExists("a"));
        }

        [Fact]
        public void CountersAreAddedCheckedSetAndRead()
        {
            var counters = Utils.findCounterHistory(TempFolder(), "s");
            // This value does not fit in an int, so reading it back as long shows that GetCounter
            // converts to whatever type is asked for.
            counters.AddCounter("a", "5000000000");
            counters.AddCounter("b", "2");
            Assert.True(counters.CounterExists("a"));
            Assert.True(counters.CounterExists("b"));
            Assert.False(counters.CounterExists("c"));
            counters.SetCounter("b", "3");
            Assert.Equal(5000000000L, counters.GetCounter<long>("a"));
            Assert.Equal(3, counters.GetCounter<int>("b"));
        }

        [Fact]
        public void ConvertParsesOrNamesValueAndField()
        {
            Assert.Equal(42, Utils.Convert<int>("42"));
            // When a field name is given, a failed parse throws a plain Exception whose message
            // quotes both the value and the field.
            var ex = Assert.Throws<Exception>(() => Utils.Convert<int>("x1", "speed"));
            Assert.Contains("\"x1\"", ex.Message);
            Assert.Contains("\"speed\"", ex.Message);
        }

        [Fact]
        public void WriteDebugCreatesThenAppends()
        {
            var file = TempFolder() + "debug.txt";
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            Utils.WriteDebug(file, "first\n");
            // The first write starts the file with a "Date " header, and the second write appends
            // to it rather than replacing it.
            Assert.StartsWith("Date ", File.ReadAllText(file));
            Utils.WriteDebug(file, "second\n");
            var text = File.ReadAllText(file);
            Assert.Contains("first", text);
            Assert.Contains("second", text);
        }

        [Fact]
        public void UnixTimeConvertsBothWays()
        {
            var date = new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc);
            // 1700000000 seconds after the Unix epoch is this UTC instant, so each conversion
            // should undo the other.
            Assert.Equal(date, 1700000000L.FromUnixTime());
            Assert.Equal(1700000000L, date.ToUnixTime());
        }

        [Fact]
        public void CreateLoggerLogsToTheDebugFileAsLog()
        {
            var folder = TempFolder();
            Directory.CreateDirectory(folder);
            var cfg = new Config();
            cfg["debug"] = folder + "x.txt";
            Utils.CreateLogger(cfg).Log("hello");
            // The logger writes to the debug path with its extension changed to .log, so x.txt
            // becomes x.log.
            Assert.Equal("hello" + Environment.NewLine, File.ReadAllText(folder + "x.log"));
        }

        [Fact]
        public void CounterErrorsAreWrapped()
        {
            var folder = TempFolder();
            var counters = Utils.findCounterHistory(folder, "s");
            counters.AddCounter("a", "1");
            // Reading a counter that is absent is reported as a conversion failure.
            var ex = Assert.Throws<Exception>(() => counters.GetCounter<int>("missing"));
            Assert.StartsWith("CONVERSION FAILED", ex.Message);
            // Once the file is removed, counter calls on the existing object fail, because they go
            // back to the file and wrap the failure in fixed messages.
            File.Delete(folder + "s.xml");
            ex = Assert.Throws<Exception>(() => counters.AddCounter("b", "2"));
            Assert.Equal("Error adding a Counter", ex.Message);
            ex = Assert.Throws<Exception>(() => counters.CounterExists("a"));
            Assert.Equal("Failed loading Counter from File in path " + folder + "s.xml", ex.Message);
        }
    }
}
