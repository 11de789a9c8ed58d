using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net;
using Castle.Facilities.TypedFactory;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using ElmeTia.Model;
using ElmeTia.Model.Brother;
using ElmeTia.Model.Database;
using ElmeTia.Model.Happy;
using ElmeTia.Model.Interop;
using ElmeTia.Model.Product;
using ElmeTia.Stubs.Hosts;
using ElmeTia.Utilities;
using ElmeTia.ViewModel;
using ElmeTia.ViewModel.Commands;
using ElmeTia.ViewModel.Commands.MachineConfig;
using Xunit;

namespace ElmeTia.Tests
{
    /// <summary>
    /// The add-machine and edit-machine windows' view model and commands, wired with the
    /// installer's registrations for them, and the help link they open (static HelpUrls).
    /// </summary>
    [Collection("Global state")]
    public class MachineWindowTests : IDisposable
    {
        private readonly WindsorContainer container = new WindsorContainer();
        /// <summary>
        /// The container hands out this same instance, so machines added to Online are seen by the
        /// manager and the view model resolved from it.
        /// </summary>
        private readonly BrotherDiscoveries discoveries = new BrotherDiscoveries();

        /// <summary>
        /// In place of the SNMP discoverer: machines the test puts online.
        /// </summary>
        private class BrotherDiscoveries : IBrotherMachineDiscoverer
        {
            public readonly ObservableCollection<DiscoveredBrotherMachine> Online = new ObservableCollection<DiscoveredBrotherMachine>();

            public BrotherDiscoveries()
            {
                // The read-only wrapper passes on changes to Online as they happen but gives
                // consumers no way to change the list.
                OnlineMachines = new ReadOnlyObservableCollection<DiscoveredBrotherMachine>(Online);
            }

            public ReadOnlyObservableCollection<DiscoveredBrotherMachine> OnlineMachines { get; }

            public void StartBackgroundDiscovery()
            {
            }

            public void Dispose()
            {
            }
        }

        public MachineWindowTests()
        {
            // Static state, replaced each time a test instance is built.
            HelpUrls.HelpResources = new HelpResources(new NativeEngineStandIn());
            // As the start does: the view model keeps the commands it built and subscribed to.
            WindsorUtils.DisablePropertyInjection(container);
            // Lets the AsFactory registrations below turn the two factory interfaces into
            // container-backed factories.
            container.RegisterTypedFactories();
            container.Register(
                Component.For<IViewFactory>().AsFactory(),
                Component.For<IViewModelFactory>().AsFactory(),
                Component.For<IRelayCommandManager>().ImplementedBy<RelayCommandManager>(),
                Component.For<INativeInteropInterface>().Instance(new NativeEngineStandIn()),
                Component.For<IProdDiff>().Instance(new ViewModelTests.Features()),
                Component.For<IDatabase>().ImplementedBy<NullDatabase>(),
                Component.For<IBrotherMachineDiscoverer>().Instance(discoveries),
                Component.For<IBrotherMachineManager>().ImplementedBy<BrotherMachineManager>(),
                Component.For<IHappyMachineDiscoverer>().ImplementedBy<NullHappyMachineDiscoverer>(),
                Component.For<IHappyMachineManager>().ImplementedBy<NullHappyMachineManager>(),
                Component.For<IMachineSetupViewModel>().ImplementedBy<MachineSetupViewModel>().LifestyleTransient(),
                Component.For<IOutputFileTypeListViewModel>().ImplementedBy<OutputFileTypeListViewModel>().LifestyleTransient(),
                Component.For<SetupMachineCommand>().LifestyleTransient(),
                Component.For<ApplyMachineConfigCommand>().LifestyleTransient(),
                Component.For<OpenHelpLinkCommand>().LifestyleTransient(),
                Component.For(typeof(OpenWindowCommand<>)).LifestyleTransient());
        }

        public void Dispose()
        {
            container.Dispose();
        }

        private static DiscoveredBrotherMachine Found(string mac)
        {
            // The MAC address is both the machine's ID and part of its name, for example "PR BB".
            return new DiscoveredBrotherMachine("PR " + mac, mac, IPAddress.Loopback, "Brother", "PR1055X", 10, 400, 1000, 500, "1.0");
        }

        [Fact]
        public void HelpLinksAreTheEngineHelpUrlForTheUserLanguageAndTopic()
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // The culture is swapped and then restored in finally, because CurrentCulture is
                // shared by whatever runs next on this thread.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal("https://help.invalid/de/HELP_HOME", HelpUrls.GetHelpUrl(HelpTopicIds.HELP_HOME).ToString());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TheAddMachineWindowListsUnconfiguredMachinesAsTheyAreFoundAndAddsAndEditsThem()
        {
            var machines = container.Resolve<IBrotherMachineManager>();
            // "AA" is already configured, so its discovery is expected to be left out of the
            // window's list.
            machines.AddMachine(new BrotherMachine("Old", "AA", IPAddress.Loopback, MachineConnectionNetworkStatus.Connected,
                10, 1, "PR1055X", "Brother", false, "1.0", 1000, 400, 500, new OutputFileTypeData("Brother PES", ".PES")));
            discoveries.Online.Add(Found("AA"));
            discoveries.Online.Add(Found("BB"));
            var window = container.Resolve<IMachineSetupViewModel>();

            // CC comes online after the view model was resolved and still shows up, so the list
            // follows the discoveries as they change.
            discoveries.Online.Add(Found("CC"));

            Assert.Equal(new[] { "BB", "CC" }, window.DiscoveredMachines.Select(machine => machine.ID));
            // Each unconfigured machine starts with .PES as its output type.
            Assert.All(window.DiscoveredMachines, machine => Assert.Equal(".PES", machine.OutputFileTypeVM.Extension));

            var commands = container.Resolve<IRelayCommandManager>();
            // The needle count edited on the discovered entry is stored on the added machine, and
            // the command returns true when it adds it.
            window.DiscoveredMachines[0].NeedlesCount = 6;
            Assert.True(commands.RunCallbackCommand<SetupMachineCommand, IDiscoveredMachineViewModel>(window.DiscoveredMachines[0]));
            var added = new BrotherMachineViewModel(machines.GetMachine("BB"));
            Assert.Equal((MachineConnectionNetworkStatus.Connected, 6, ".PES"), (added.NetworkStatus, added.NeedlesCount, added.OutputFileType.Extension));

            var fileType = window.DiscoveredMachines[0].OutputFileTypeVM;
            var unchanged = new EditMachineValues(added, fileType, "PR1055X", "Brother", false, 1, 6);
            var edited = new EditMachineValues(added, fileType, "PR1055X", "Brother", true, 1, 10);
            // Values equal to the stored machine (no rotation, 6 needles) make the command return
            // false; the edit to rotation and 10 needles returns true and is kept.
            Assert.False(commands.RunCallbackCommand<ApplyMachineConfigCommand, EditMachineValues>(unchanged));
            Assert.True(commands.RunCallbackCommand<ApplyMachineConfigCommand, EditMachineValues>(edited));
            Assert.Equal((true, 10), (machines.GetMachine("BB").RotateDesign, machines.GetMachine("BB").NeedlesCount));
        }
    }
}
