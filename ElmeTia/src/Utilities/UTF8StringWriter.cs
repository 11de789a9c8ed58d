/*
 * A StringWriter whose Encoding property reports UTF-8 instead of UTF-16.
 */
using System.IO;
using System.Text;

namespace ElmeTia.Utilities;

public class UTF8StringWriter : StringWriter
{
    public override Encoding Encoding => Encoding.UTF8;
}
