namespace ElmeTia.ViewModel
{
    /// <summary>
    /// Marker for the view models the container registers.
    /// </summary>
    public interface IViewModel
    {
    }
}
