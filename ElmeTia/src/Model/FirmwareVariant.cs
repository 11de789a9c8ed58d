/*
 * Names the known firmware variants, each with a root-access form, plus Unknown.
 */
namespace ElmeTia.Model
{
    public enum FirmwareVariant
    {
        TC58,
        S34MS02,
        TC58RootAccess,
        S34MS02RootAccess,
        Unknown
    }
}
