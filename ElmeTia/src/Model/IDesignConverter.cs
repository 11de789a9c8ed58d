/*
 * Converts a named design with the given options, from either a stream or a byte array, returning
 * a string.
 */
using System.IO;
using ElmeTia;
using ElmeTia.Logging;

namespace ElmeTia.Model
{
    public interface IDesignConverter
    {
        string ConvertDesign(string designName, DesignConversionOptions options, Stream designContents);
        string ConvertDesign(string designName, DesignConversionOptions options, byte[] designContents);
    }
}
