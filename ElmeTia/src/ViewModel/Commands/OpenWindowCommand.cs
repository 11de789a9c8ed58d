/*
 * Opens a window of view type T through the view factory and ignores the command parameter. If
 * creating the view throws, the exception is logged and its innermost message is shown. Otherwise
 * the view is registered with DestroyOnClose and shown.
 */
using System;
using ElmeTia.Logging;
using ElmeTia.Utilities;
using ElmeTia.View;

namespace ElmeTia.ViewModel.Commands
{
    public class OpenWindowCommand<T> : RelayCommand where T : IView
    {
        private readonly IViewFactory viewFactory;

        public OpenWindowCommand(IViewFactory viewFactory)
        {
            this.viewFactory = viewFactory;
            execute = OpenWindow;
        }

        public void OpenWindow(object param)
        {
            IView window;
            try
            {
                window = viewFactory.CreateView<T>();
            }
            catch (Exception e)
            {
                Log.Exception(e);
                MessageBox.ShowError(e.InnermostException().Message);

                return;
            }

            LifetimeManagement.DestroyOnClose(window, viewFactory);
            window.ShowWindow();
        }
    }
}
