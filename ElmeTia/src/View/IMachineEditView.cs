using System;

namespace ElmeTia.View
{
    /// <summary>
    /// Edit window for one machine, created by IViewFactory.CreateView from the machine view model.
    /// IDisposable so that destroying the view also destroys the view model it created.
    /// </summary>
    public interface IMachineEditView : IView, IDisposable
    {
    }
}
