namespace ElmeTia.View
{
    /// <summary>
    /// Modal progress window running one background task; created by
    /// IViewFactory.CreateModalProgressView.
    /// </summary>
    public interface IModalProgressView : IView
    {
    }
}
