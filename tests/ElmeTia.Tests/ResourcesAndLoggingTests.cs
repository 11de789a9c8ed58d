using System;
using System.Collections.Generic;
using System.IO;
using DraneZa;
using ElmeTia.Logging;
using Xunit;

namespace ElmeTia.Tests
{
    [Collection("Global state")]
    public class ResourcesAndLoggingTests
    {
        private class Strings : IResourceDictionary
        {
            public readonly Dictionary<object, object> Values = new Dictionary<object, object>();
            public object this[object key] => Values.TryGetValue(key, out var value) ? value : null;
        }

        private class Keys
        {
            public static string FIRST_KEY;
            public static string SECOND_KEY;
            public static int NotAKey = 7;
        }

        [Fact]
        public void ResManagerLooksUpFormatsAndReportsMissingKeys()
        {
            var previous = DraneZa.ResourceDictionary.TheResources;
            var strings = new Strings();
            strings.Values[StrKeys.IDS_YES] = "Yes";
            strings.Values[StrKeys.IDS_TAG_FORMAT] = "{0} ({1})";
            DraneZa.ResourceDictionary.TheResources = strings;
            try
            {
                Assert.Equal("Yes", ResManager.GetString(StrKeys.IDS_YES));
                Assert.Equal("hub (A1)", ResManager.GetFormattedString(StrKeys.IDS_TAG_FORMAT, "hub", "A1"));
                Assert.Equal("{0} ({1})", ResManager.GetFormattedString(StrKeys.IDS_TAG_FORMAT, "hub"));

                var missing = Assert.Throws<InvalidResourceException>(() => ResManager.GetString(StrKeys.IDS_NONE));
                Assert.Contains("IDS_NONE", missing.Message);
                Assert.Throws<InvalidResourceException>(() => ResManager.GetStrings(new[] { StrKeys.IDS_YES, StrKeys.IDS_NONE }));
            }
            finally
            {
                DraneZa.ResourceDictionary.TheResources = previous;
            }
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
            Log.SetLogger(new CompositeLogger(new ILogger[] { new FileLogger(path), new NullLogger() }));
            try
            {
                Log.Info("hub started");
                Log.Error("device lost");
                Log.Exception(new InvalidOperationException("bad state"), "upload failed");

                var text = File.ReadAllText(path);
                Assert.Contains("[INF] hub started\r\n", text);
                Assert.Contains("[ERR] device lost\r\n", text);
                Assert.Contains("[ERR]upload failed", text);
                Assert.Contains("System.InvalidOperationException: bad state", text);
            }
            finally
            {
                Log.SetLogger(new NullLogger());
                File.Delete(path);
            }
        }
    }
}
