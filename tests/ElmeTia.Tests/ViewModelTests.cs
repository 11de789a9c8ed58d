/*
 * Builds view models straight from models, with no window. Device wraps a DeviceModel with ID D1
 * after running a setup action on it, Selected places that view model in a DeviceSelectionHandler,
 * and Features fakes the product's feature set. Each test changes model or view-model state step
 * by step and checks the derived values: change notifications, CanApplyChanges, CanSubmit and the
 * cancel flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElmeTia.Model;
using ElmeTia.Model.Brother;
using ElmeTia.Model.Happy;
using ElmeTia.Model.Product;
using ElmeTia.ViewModel;
using ElmeTia.ViewModel.Commands;
using ElmeTia.ViewModel.DesignTimeViewModels;
using Xunit;

namespace ElmeTia.Tests
{
    /// <summary>
    /// View-model logic that runs without WPF: the device edit tabs, the network step of the setup
    /// wizard, the item view models of the connections list and the modal progress.
    /// </summary>
    public class ViewModelTests
    {
        /// <summary>
        /// ProdDiff asks the native engine but shows a WPF message box when that fails, so it does
        /// not load here: this double answers HasFeature from a list.
        /// </summary>
        internal class Features : IProdDiff
        {
            private readonly ProductFeature[] features;

            public Features(params ProductFeature[] features)
            {
                this.features = features;
            }

            /// <summary>
            /// An empty feature list reports every feature as missing.
            /// </summary>
            public bool HasFeature(ProductFeature featureId) => features.Contains(featureId);

            /// <summary>
            /// Every type counts as supported, so tests vary only the features.
            /// </summary>
            public bool ProductSupportsType(Type type) => true;
        }

        /// <summary>
        /// The setup action runs before the view model is built, so the view model starts from the
        /// prepared values.
        /// </summary>
        private static DeviceViewModel Device(Action<DeviceModel> setup)
        {
            var model = new DeviceModel("D1");
            setup(model);
            return new DeviceViewModel(model, new NullWaitCursorFactory());
        }

        private static DeviceSelectionHandler Selected(DeviceViewModel device)
        {
            return new DeviceSelectionHandler { SelectedDevice = device };
        }

        [Fact]
        public void ItemViewModelsForwardModelChangesUntilDisposedAndHappyMachinesShowOneHeadAndTheirBrand()
        {
            var device = Device(model => model.Name = "Hub");
            var brotherModel = new BrotherMachine("PR", "AA", null, MachineConnectionNetworkStatus.Disconnected,
                10, 1, "PR1055X", "Brother", false, "1.0", 1000, 400, 500, new OutputFileTypeData("Brother PES", ".PES"));
            var brother = new BrotherMachineViewModel(brotherModel);
            var happy = new HappyMachineViewModel(new HappyMachine("HCS", "BB", MachineConnectionNetworkStatus.Disconnected, null,
                15, 4, "HCS3", true, new OutputFileTypeData("Happy TAP", ".TAP")));
            var changed = new List<string>();
            device.PropertyChanged += (sender, e) => changed.Add("device " + e.PropertyName);
            brother.PropertyChanged += (sender, e) => changed.Add("brother " + e.PropertyName);

            // The rename and the status change happen before Dispose; the later rename to Store
            // should add nothing to the list.
            device.Model.Name = "Cutting room";
            brotherModel.NetworkStatus = MachineConnectionNetworkStatus.Connected;
            device.Dispose();
            device.Model.Name = "Store";

            // Forwarded notifications keep the model's property names, so exactly two entries are
            // expected, in the order the changes were made.
            Assert.Equal(new[] { "device Name", "brother NetworkStatus" }, changed);
            // Happy machines are single-head and show their brand, whatever the model holds.
            Assert.Equal((1, "Happy"), (happy.HeadsCount, happy.MachineBrand));
        }

        [Fact]
        public void MemorySizeSelectsTheMatchingPresetOrTheCustomSizeAndSeesChanges()
        {
            // 32000000 bytes is shown as the 32 MB preset, so presets count a megabyte as
            // 1,000,000 bytes. Nothing differs from the device yet, so changes cannot be applied.
            var preset = new MemorySizeViewModel(Selected(Device(model => model.MemorySize = 32000000)));
            Assert.Equal("32 MB", preset.MemoryOptions.Single(option => option.IsSelected).DisplayString);
            Assert.False(preset.CanApplyChanges());
            // The old option is cleared by hand before 64 MB is chosen. The selection then differs
            // from the device's 32 MB, which makes CanApplyChanges true.
            preset.MemoryOptions.Single(option => option.IsSelected).IsSelected = false;
            preset.MemoryOptions.Single(option => option.DisplayString == "64 MB").IsSelected = true;
            Assert.True(preset.CanApplyChanges());

            // 5000000 bytes matches no preset, so the custom option is selected and shows 5.
            // Setting 6 differs from the device, and GetMemorySizeValues reports the new 6.
            var custom = new MemorySizeViewModel(Selected(Device(model => model.MemorySize = 5000000)));
            Assert.True(custom.MemoryOptions.Single(option => option.IsSelected).IsCustom);
            Assert.Equal(5, custom.CustomSizeMB);
            Assert.False(custom.CanApplyChanges());
            custom.CustomSizeMB = 6;
            Assert.True(custom.CanApplyChanges());
            Assert.Equal(6, custom.GetMemorySizeValues().CustomSizeMB);
        }

        [Fact]
        public void OutputFoldersOfferTheProductFoldersKeepTheDeviceFolderAndStoreRootAsEmpty()
        {
            var commercial = new Features(ProductFeature.FEATURE_EMBROIDERY_CONNECT_COMMERCIAL_MACHINES);
            var root = new DeviceOutputFolderViewModel(Device(model => model.OutputFolder = ""), commercial);
            // With the commercial-machines feature, the list starts with the localised root folder
            // name, followed by three product folders. Picking the root yields an empty folder
            // string.
            Assert.Equal(new[] { DraneZa.ResManager.GetString(DraneZa.StrKeys.IDS_ROOT_FOLDER), "EMB/embf/", "Designs.tfd/", "Designs.fdr/" }, root.StorageFolders);
            Assert.Equal(root.StorageFolders[0], root.SelectedStorageFolder);
            Assert.Equal("", root.GetProcessedOutFolderString());

            // Without the feature three entries are offered. The device's own folder Mine stays
            // selected and gains a trailing slash when processed.
            var own = new DeviceOutputFolderViewModel(Device(model => model.OutputFolder = "Mine"), new Features());
            Assert.Equal(3, own.StorageFolders.Count);
            Assert.Equal("Mine", own.SelectedStorageFolder);
            Assert.Equal("Mine/", own.GetProcessedOutFolderString());
        }

        [Fact]
        public void TheChosenNetworkCanBeSubmittedWithTheCredentialsItsSecurityNeeds()
        {
            var context = new DeviceSetupContext(null);
            var configure = new ConfigureNetworkViewModel(context);
            // No network is selected yet, so submitting is refused.
            Assert.False(configure.CanSubmit);

            // An open network needs no credentials, so it can be submitted at once.
            context.SelectedNetwork = new NetworkInformationViewModel("Guest", WifiAuth.None);
            Assert.True(configure.CanSubmit);

            // Worked through: WPA2 needs a password, so an empty one is refused and "secret"
            // allows submission. Switching to WPAEnterprise also needs a user name, so submitting
            // is refused until "fitter" is set.
            context.SelectedNetwork = new NetworkInformationViewModel("Office", new[] { WifiAuth.WPA2, WifiAuth.WPAEnterprise });
            Assert.False(configure.CanSubmit);
            configure.Network.Password = "secret";
            Assert.True(configure.CanSubmit);
            configure.Network.SelectedSecurityType = WifiAuth.WPAEnterprise;
            Assert.False(configure.CanSubmit);
            configure.Network.UserName = "fitter";
            Assert.True(configure.CanSubmit);
        }

        [Fact]
        public void ChoosingTheCustomNetworkLetsTheNetworkStepGoOn()
        {
            var context = new DeviceSetupContext(null);
            var select = new SelectNetworkViewModel(context, null, null);
            var changed = new List<string>();
            select.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // The command changes only the shared context, so select learns of the choice through
            // the context and must raise CanSubmit itself.
            new SelectNetworkCommand().Execute(new SelectNetworkValues(context, new CustomNetworkInformationViewModel()));

            Assert.True(select.CanSubmit);
            Assert.Contains(nameof(select.CanSubmit), changed);
        }

        [Fact]
        public async Task ClosingTheProgressWindowCancelsCancellableWorkOnly()
        {
            var started = new SemaphoreSlim(0);
            var release = new ManualResetEventSlim();
            var completed = new TaskCompletionSource<RunWorkerCompletedEventArgs>();
            // The two view models differ only in their two flags. The assertions below show the
            // first accepts being cancelled and the second does not. The first one's work never
            // returns, and the second one's work waits for release.
            var upload = new ModalProgressViewModel((sender, e) => { started.Release(); Thread.Sleep(Timeout.Infinite); }, true, false);
            var locked = new ModalProgressViewModel((sender, e) => { started.Release(); release.Wait(); }, false, true);
            upload.WorkerCompleted += (sender, e) => completed.TrySetResult(e);

            upload.StartWork();
            locked.StartWork();
            // Both workers have to be running before closing is tried, so the abort acts on live
            // work; each wait gives up after 5 seconds.
            Assert.True(await started.WaitAsync(5000) && await started.WaitAsync(5000));
            var closingLocked = new CancelEventArgs();
            // Aborting the second view model sets Cancel on its close arguments, which keeps its
            // window open while the work goes on.
            locked.AbortCommand.Execute(closingLocked);
            var closingUpload = new CancelEventArgs();
            upload.AbortCommand.Execute(closingUpload);
            // Releasing the second worker lets it finish. The first one still sleeps, so the
            // completion awaited below is the one the cancellation produced.
            release.Set();

            Assert.True(closingLocked.Cancel);
            Assert.False(closingUpload.Cancel);
            Assert.True((await completed.Task.WaitAsync(TimeSpan.FromSeconds(5))).Cancelled);
            // After cancelling, the first view model also sets WindowCloseTrigger, asking its
            // window to close.
            Assert.True(upload.WindowCloseTrigger);
        }
    }
}
