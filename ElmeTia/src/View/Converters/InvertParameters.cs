/*
 * Two-valued mode, Normal or Inverted, used by the view converters.
 */
namespace ElmeTia.View.Converters
{
    public enum InvertParameters
    {
        Normal,
        Inverted,
    }
}
