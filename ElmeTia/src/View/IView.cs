/*
 * Minimal contract for a view that can show its window.
 */
namespace ElmeTia.View
{
    public interface IView
    {
        void ShowWindow();
    }
}
