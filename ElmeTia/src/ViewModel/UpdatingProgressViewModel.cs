/*
 * Drives the window shown during a device update and decides when it closes. It closes when the
 * handler reports completion for the device being updated, or shows a time-out error after ten
 * minutes. Either path goes through Close, which detaches both the event handler and the timer and
 * then raises WindowCloseTrigger for the view to act on.
 */
using ElmeTia.Model;
using ElmeTia.Utilities;
using DraneZa;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;

namespace ElmeTia.ViewModel
{
    public class UpdatingProgressViewModel : ObservableObject, IUpdatingProgressViewModel
    {
        private readonly IDeviceUpdateTaskHandler updateTaskHandler;
        private readonly string updatingDeviceID;
        private readonly DispatcherTimer updateTimer;

        private bool _windowCloseTrigger;
        public bool WindowCloseTrigger
        {
            get => _windowCloseTrigger;
            set => SetProperty(ref _windowCloseTrigger, value);
        }

        public UpdatingProgressViewModel(IDeviceUpdateTaskHandler updateTaskHandler, string updatingDeviceID)
        {
            this.updateTaskHandler = updateTaskHandler;
            this.updatingDeviceID = updatingDeviceID;

            updateTaskHandler.UpdateComplete += HandleUpdateComplete;

            updateTimer = new DispatcherTimer();
            updateTimer.Interval = TimeSpan.FromMinutes(10);
            // The timer starts in the constructor, so the ten-minute limit counts from the moment
            // the view model is created, not from when the window appears.
            updateTimer.Tick += Timeout;
            updateTimer.Start();
        }

        private void Timeout(object sender, EventArgs e)
        {
            // Close runs before the error message, so the progress window is told to close before
            // the time-out message is shown.
            Close();

            MessageBox.ShowError(ResManager.GetString(StrKeys.IDS_UPDATE_FAILED_TIME_OUT));
        }

        private void HandleUpdateComplete(object sender, UpdateCompleteEventArgs e)
        {
            // The handler reports completions for any device, and comparing UUIDs ignores every
            // event except the one for the device this window tracks.
            if (e.UpdatedDeviceUUID == updatingDeviceID)
            {
                Close();
            }
        }

        private void Close()
        {
            // Detaching the handler and stopping the timer means neither path can call Close
            // again. It also stops the handler's event from keeping this view model referenced.
            updateTaskHandler.UpdateComplete -= HandleUpdateComplete;

            updateTimer.Tick -= Timeout;
            updateTimer.Stop();

            // The trigger is set through the application dispatcher, so the property-change
            // notification the view binds to is raised on that dispatcher's thread whatever thread
            // called Close.
            ElmeTia.Utilities.Dispatcher.TheDispatcher.Invoke(() => WindowCloseTrigger = true);
        }
    }
}
