/*
 * Exercises the string-resource lookup, the key initialiser and file logging against the string
 * dictionary that TestStrings installs at module load. The class is in the "Global state"
 * collection because it reassigns static key fields and replaces the process-wide logger through
 * Log.SetLogger. Tests in that collection run one after another.
 */
using System;
using System.IO;
using DraneZa;
using ElmeTia.Logging;
using Xunit;

namespace ElmeTia.Tests
{
    [Collection("Global state")]
    public class ResourcesAndLoggingTests
    {
        /// <summary>
        /// Two null string fields and an int field. After Init the string fields should hold their
        /// own names while the int keeps its 7, which shows that only string fields are set.
        /// </summary>
        private class Keys
        {
            public static string FIRST_KEY;
            public static string SECOND_KEY;
            public static int NotAKey = 7;
        }

        [Fact]
        public void ResManagerLooksUpFormatsAndReportsMissingKeys()
        {
            Assert.Equal("Yes", ResManager.GetString(StrKeys.IDS_YES));
            Assert.Equal("The changes could not be applied to the device: refused", ResManager.GetFormattedString(StrKeys.IDS_APPLY_CHANGES_FAILED, "refused"));
            // With no format arguments, the {0} placeholder is expected back untouched rather than
            // an exception.
            Assert.Equal("The changes could not be applied to the device: {0}", ResManager.GetFormattedString(StrKeys.IDS_APPLY_CHANGES_FAILED));

            var missing = Assert.Throws<InvalidResourceException>(() => ResManager.GetString("IDS_NOT_A_KEY"));
            Assert.Contains("IDS_NOT_A_KEY", missing.Message);
            // One unknown key in a batch is expected to fail the whole call, even though the other
            // key exists.
            Assert.Throws<InvalidResourceException>(() => ResManager.GetStrings(new[] { StrKeys.IDS_YES, "IDS_NOT_A_KEY" }));
        }

        [Fact]
        public void KeyInitialiserSetsEachStringKeyToItsName()
        {
            KeyInitialiser.Init(typeof(Keys));

            Assert.Equal("FIRST_KEY", Keys.FIRST_KEY);
            Assert.Equal("SECOND_KEY", Keys.SECOND_KEY);
            Assert.Equal(7, Keys.NotAKey);
            Assert.Equal("IMG_BRAND_LOGO", ImgKeys.IMG_BRAND_LOGO);
            Assert.Equal("IDS_HAPPY_PORT_ALREADY_IN_USE", StrKeys.IDS_HAPPY_PORT_ALREADY_IN_USE);
        }

        [Fact]
        public void FileLoggerWritesWhatLogIsGiven()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            // The file logger sits inside a composite next to a NullLogger, so the assertions also
            // show that the composite passes each entry on to the file.
            Log.SetLogger(new CompositeLogger(new ILogger[] { new FileLogger(path), new NullLogger() }));
            try
            {
                Log.Info("hub started");
                Log.Error("device lost");
                Log.Exception(new InvalidOperationException("bad state"), "upload failed");

                var text = File.ReadAllText(path);
                Assert.Contains("[INF] hub started\r\n", text);
                Assert.Contains("[ERR] device lost\r\n", text);
                // Exception entries are expected with no space after the level tag, unlike Info
                // and Error, and followed by the exception's type and message.
                Assert.Contains("[ERR]upload failed", text);
                Assert.Contains("System.InvalidOperationException: bad state", text);
            }
            finally
            {
                // The logger is process-wide, so a NullLogger is put back before the file is
                // deleted. Later tests then no longer log to this path.
                Log.SetLogger(new NullLogger());
                File.Delete(path);
            }
        }
    }
}
