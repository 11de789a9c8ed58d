namespace ElmeTia.Model;

/// <summary>
/// File options to be used when converting a design file.
/// </summary>
public class DesignConversionOptions
{
    /// <summary>
    /// The extension of the output file
    /// </summary>
    public string OutputFileExtension { get; }
    
    /// <summary>
    /// Should the design be rotated 90 degrees before conversion
    /// </summary>
    public bool RotateDesign { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="DesignConversionOptions"/> class.
    /// </summary>
    /// <param name="outputFileExtension">The extension of the output file</param>
    /// <param name="rotateDesign">Should the design be rotated 90 degrees before conversion</param>
    public DesignConversionOptions(string outputFileExtension, bool rotateDesign)
    {
        // Used with Path.ChangeExtension; the wildcard forms ".Z??" and ".U??" are turned into
        // concrete extensions by DesignConverter.
        OutputFileExtension = outputFileExtension;
        RotateDesign = rotateDesign;
    }
}
