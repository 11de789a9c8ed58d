using System;
using System.IO;
using ElmeTia.Logging;
using ElmeTia.Model.Interop;
using ElmeTia.Utilities;
using Ixsara.Threading;

namespace ElmeTia.Model;

/// <summary>
/// Design conversion utility.
/// </summary>
public class DesignConverter : IDesignConverter
{
    private readonly INativeInteropInterface interopInterface;
    private uint nativeConvertResult;

    /// <summary>
    /// Initializes a new instance of the <see cref="DesignConverter"/> class.
    /// </summary>
    /// <param name="interopInterface">The interop interface</param>
    public DesignConverter(INativeInteropInterface interopInterface)
    {
        this.interopInterface = interopInterface;
    }

    /// <summary>
    /// Converts the specified .Wbu design file into the specified output format.
    /// </summary>
    /// <param name="designName">The input design file name.</param>
    /// <param name="options">The convert options.</param>
    /// <param name="designContents">The design contents.</param>
    /// <returns>Name of the directory where converted files are located</returns>
    public string ConvertDesign(string designName, DesignConversionOptions options, byte[] designContents)
    {
        try
        {
            // Generate a temporary file name and write the contents of the design to it
            var tmpFile = GetTemporaryDesignFilePath(designName);
            File.WriteAllBytes(tmpFile, designContents);
            
            // Disposed on return, after the conversion below has finished reading the file.
            using var tmpFileAutoDelete = new FileAutoDeleter(tmpFile);

            // Convert the design
            return ConvertDesign(designName, tmpFile, options);
        }
        catch (Exception e)
        {
            // Any failure, including write errors, is logged and reported as null, the same as a
            // failed conversion.
            Log.Exception(e, "");
            return null;
        }
    }
    
    /// <summary>
    /// Converts the specified .Wbu design file into the specified output format.
    /// </summary>
    /// <param name="designName">The input design file name.</param>
    /// <param name="options">The convert options.</param>
    /// <param name="designContents">The design contents.</param>
    /// <returns>Name of the directory where converted files are located</returns>
    public string ConvertDesign(string designName, DesignConversionOptions options, Stream designContents)
    {
        try
        {
            // Generate a temporary file name
            var tmpFile = GetTemporaryDesignFilePath(designName);

            // The file stream is closed before conversion so the native converter can open the
            // file.
            using (var f = new FileStream(tmpFile, FileMode.Create, FileAccess.Write))
            {
                // Rewinds first, so the whole stream is copied even if the caller has already read
                // from it; the stream must be seekable.
                designContents.Position = 0;
                designContents.CopyTo(f);
            }

            using var tmpFileAutoDelete = new FileAutoDeleter(tmpFile);

            // Convert the design
            return ConvertDesign(designName, tmpFile, options);
        }
        catch (Exception e)
        {
            Log.Exception(e, "");
            return null;
        }
    }

    /// <summary>
    /// Converts the specified .Wbu design file into the specified output format.
    /// </summary>
    /// <param name="designName">The design file name in the local storage.</param>
    /// <param name="designFilePath">Path to the design file</param>
    /// <param name="options">The convert options.</param>
    /// <returns>Name of the directory where converted files are located</returns>
    private string ConvertDesign(string designName, string designFilePath, DesignConversionOptions options)
    {
        // Get the path of the (new) converted file
        var directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        // Each conversion gets its own GUID directory, so repeated conversions of the same design
        // don't overwrite each other's output. The caller owns the returned directory.
        var outputFilePath = Path.Combine(directory, GetConvertedFileName(designName, options));

        // Create directory to store converted design
        Directory.CreateDirectory(directory);

        // Convert design file
        var staThread = new STAThread(param =>
        {
            // The native call runs on the thread STAThread creates; its result is handed back
            // through the field and read only after Join.
            var convertTaskArgs = param as ConvertTaskArgs;
            nativeConvertResult = interopInterface.ConvertDesign(convertTaskArgs.InputPath, convertTaskArgs.OutputPath, convertTaskArgs.RotateDesign);
        });
        
        staThread.Start(new ConvertTaskArgs { InputPath = designFilePath, OutputPath = outputFilePath, RotateDesign = options.RotateDesign });
        // Join blocks until the native call returns, which makes ConvertDesign synchronous and the
        // result field ready to read.
        staThread.Join();

        // Any non-zero native result is a failure and is logged in hex, e.g. a result of 255 is
        // logged as 0xFF.
        if (nativeConvertResult != 0)
        {
            // Conversion failed
            Log.Error($"Design file conversion failed. Error code: 0x{nativeConvertResult:X}");
            return null;
        }

        return directory;
    }

    /// <summary>
    /// Creates a temporary design file path with a random name
    /// </summary>
    /// <param name="designName">Actual design name</param>
    /// <returns>Temporary design file</returns>
    private string GetTemporaryDesignFilePath(string designName)
    {
        // Random temporary name with the design's extension, e.g. for design rose.wbu a name like
        // tmp3F2.tmp becomes tmp3F2.wbu.
        var tempFileName = Path.GetTempFileName();
        File.Delete(tempFileName);
        return Path.ChangeExtension(tempFileName, Path.GetExtension(designName));
    }

    /// <summary>
    /// Gets the name of the converted output file based on the original name and the convert options.
    /// </summary>
    /// <param name="designName">The design file name.</param>
    /// <param name="options">The convert options.</param>
    /// <returns>Output file name</returns>
    private string GetConvertedFileName(string designName, DesignConversionOptions options)
    {
        var convertExtension = options.OutputFileExtension;
        // Wildcard extensions are replaced with concrete ones: rose.wbu with ".Z??" becomes
        // rose.Z00, with ".U??" rose.U01. Any other extension is used as given.
        if (convertExtension == ".Z??")
        {
            convertExtension = ".Z00";
        }
        else if (convertExtension == ".U??")
        {
            convertExtension = ".U01";
        }

        return Path.ChangeExtension(designName, convertExtension);
    }

    /// <summary>
    /// Class to hold convert task arguments
    /// </summary>
    private class ConvertTaskArgs
    {
        public string InputPath;
        public string OutputPath;
        public bool RotateDesign;
    }
}
