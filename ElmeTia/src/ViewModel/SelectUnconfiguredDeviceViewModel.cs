/*
 * Exposes the device manager's view of unconfigured devices and keeps the shared device-setup
 * context in step with it. The constructor selects the first device in the view and sets the any
 * and multiple flags from the size of the source collection. The CollectionChanged handler repeats
 * this on every change, but replaces the selection only when the selected device is no longer in
 * the source list. Dispose detaches the handler that the constructor attached to the manager's
 * view.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using ElmeTia.Model;

namespace ElmeTia.ViewModel
{
    public class SelectUnconfiguredDeviceViewModel : ObservableObject, IViewModel, ISelectUnconfiguredDeviceViewModel, IDisposable
    {
        public IDeviceSetupContext DeviceSetupContext { get; }

        public ICollectionView UnconfiguredDevices { get; }

        public SelectUnconfiguredDeviceViewModel(IDeviceSetupContext deviceSetupContext, IDeviceManager deviceManager)
        {
            UnconfiguredDevices = deviceManager.UnconfiguredDevicesView;
            UnconfiguredDevices.CollectionChanged += UnconfiguredDevices_CollectionChanged;

            DeviceSetupContext = deviceSetupContext;
            DeviceSetupContext.SelectedUnconfiguredDevice = GetFirstOrDefaultUnconfiguredDevice();

            // The count comes from SourceCollection rather than the view, so any filter on the
            // view does not affect the flags. Zero devices sets both flags false, one sets only
            // the first, and three sets both true.
            int numberOfDevices = UnconfiguredDevices.SourceCollection.Cast<object>().Count();

            DeviceSetupContext.AnyUnconfiguredDevicesConnected = numberOfDevices > 0;
            DeviceSetupContext.MultipleUnconfiguredDevicesConnected = numberOfDevices > 1;
        }

        public void Dispose()
        {
            UnconfiguredDevices.CollectionChanged -= UnconfiguredDevices_CollectionChanged;
        }

        /// <summary>
        /// Walks the view in its current order and returns its first item, or null when the view is
        /// empty. The cast assumes that the view holds UnconfiguredDeviceData.
        /// </summary>
        public UnconfiguredDeviceData GetFirstOrDefaultUnconfiguredDevice()
        {
            IEnumerator enumerator = UnconfiguredDevices.GetEnumerator();
            if (!enumerator.MoveNext())
            {
                return null;
            }
            return (UnconfiguredDeviceData)enumerator.Current;
        }

        private void UnconfiguredDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // This is a lazy query, so Contains and Count below each enumerate the source
            // collection again.
            IEnumerable<UnconfiguredDeviceData> unconfiguredDevices = UnconfiguredDevices.SourceCollection.Cast<UnconfiguredDeviceData>();

            // If the selected device is removed from the device list, select first on, if it exists
            if (!unconfiguredDevices.Contains(DeviceSetupContext.SelectedUnconfiguredDevice))
            {
                DeviceSetupContext.SelectedUnconfiguredDevice = GetFirstOrDefaultUnconfiguredDevice();
            }

            // The flags are recomputed on every change, even when the selection was kept.
            int numberOfDevices = unconfiguredDevices.Count();

            DeviceSetupContext.AnyUnconfiguredDevicesConnected = numberOfDevices > 0;
            DeviceSetupContext.MultipleUnconfiguredDevicesConnected = numberOfDevices > 1;
        }
    }
}
