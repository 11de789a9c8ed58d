using System.IO;
using System.Linq;
using ElmeTia.Model;
using ElmeTia.Stubs.Hosts;
using Xunit;

namespace ElmeTia.Tests
{
    /// <summary>
    /// Design conversion as the transfers call it, with the native engine's stand-in (which
    /// copies the design): each conversion gets a folder of its own holding the converted file.
    /// </summary>
    public class DesignConverterTests
    {
        [Fact]
        public void ADesignIsConvertedIntoANewFolderUnderItsNameWithTheNumberedExtensionsFilledIn()
        {
            var converter = new DesignConverter(new NativeEngineStandIn());

            var fromStream = converter.ConvertDesign("rose.EMB", new DesignConversionOptions(".Z??", false), new MemoryStream(new byte[] { 1, 2 }));
            var fromBytes = converter.ConvertDesign("rose.EMB", new DesignConversionOptions(".U??", true), new byte[] { 3 });

            Assert.NotEqual(fromStream, fromBytes);
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(Directory.GetFiles(fromStream).Single(path => Path.GetFileName(path) == "rose.Z00")));
            Assert.Equal(new byte[] { 3 }, File.ReadAllBytes(Directory.GetFiles(fromBytes).Single(path => Path.GetFileName(path) == "rose.U01")));
            Directory.Delete(fromStream, true);
            Directory.Delete(fromBytes, true);
        }
    }
}
