/*
 * Ties a cleanup action to a view's window closing: the action runs on the Closed event and the
 * handler then unsubscribes itself.
 */
using ElmeTia.View;
using ElmeTia.ViewModel;
using System;
using System.Windows;

namespace ElmeTia.Utilities
{
    internal static class LifetimeManagement
    {
        public static void DestroyOnClose(this IView view, IViewFactory viewFactory)
        {
            // Destroys the view through its factory once its window closes.
            RunOnClose(view, () => viewFactory.DestroyView(view));
        }

        public static void RunOnClose(IView view, Action action)
        {
            // A view that is not a Window gets no handler, so its action never runs.
            if (view is Window window)
            {
                window.Closed += WindowOnClosed;
            }

            void WindowOnClosed(object sender, EventArgs e)
            {
                action();
                window.Closed -= WindowOnClosed;
            }
        }
    }
}
