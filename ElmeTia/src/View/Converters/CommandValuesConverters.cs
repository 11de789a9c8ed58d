using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using ElmeTia.Model;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.ViewModel;
using ElmeTia.ViewModel.Commands;
using ElmeTia.ViewModel.Commands.DeviceConfig;
using ElmeTia.ViewModel.Commands.MachineConfig;
using ElmeTia.ViewModel.Commands.ManageDevices;
using ElmeTia.ViewModel.Commands.Testing;

namespace ElmeTia.View.Converters
{
    /// <summary>
    /// Builds a command parameter from a MultiBinding's values, given in the order the subclass
    /// names. Null while a value is still unset (for example before the DataContext arrives).
    /// One way only.
    /// </summary>
    public abstract class CommandValuesConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Contains(DependencyProperty.UnsetValue) ? null : Build(values);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        protected abstract object Build(object[] values);
    }

    /// <summary>
    /// MachineVM, OutputFileTypeVM (the selected OutputFileTypeViewModel), MachineModel,
    /// MachineBrand, RotateDesign, HeadsCount, NeedlesCount.
    /// </summary>
    public class EditMachineValuesConverter : CommandValuesConverter
    {
        protected override object Build(object[] values)
        {
            return new EditMachineValues((IMachineConnectionViewModel)values[0], (OutputFileTypeViewModel)values[1],
                (string)values[2], (string)values[3], (bool)values[4], (int)values[5], (int)values[6]);
        }
    }

    /// <summary>
    /// KeepDesignsOnPower, PullAutoDelete, DeviceVM. Keeping designs is the inverse of deleting
    /// them on power, as DesignOptionsViewModel.ApplyChanges builds it.
    /// </summary>
    public class DesignOptionsValuesConverter : CommandValuesConverter
    {
        protected override object Build(object[] values)
        {
            return new DesignOptionsValues(!(bool)values[0], (bool)values[1], (IDeviceViewModel)values[2]);
        }
    }

    /// <summary>
    /// SelectedAdapter, UseDefaultProxySettings, UseProxyServer, Address, Port.
    /// </summary>
    public class ApplicationSettingsValuesConverter : CommandValuesConverter
    {
        protected override object Build(object[] values)
        {
            return new ApplicationSettingsValues((NetworkAdapterViewModel)values[0], (bool)values[1], (bool)values[2],
                (string)values[3], (int)values[4]);
        }
    }

    /// <summary>
    /// DeviceSetupContext, the chosen network (a NetworkInformationViewModel).
    /// </summary>
    public class SelectNetworkValuesConverter : CommandValuesConverter
    {
        protected override object Build(object[] values)
        {
            return new SelectNetworkValues((IDeviceSetupContext)values[0], (NetworkInformationViewModel)values[1]);
        }
    }

    /// <summary>
    /// DeviceSetupContext, the listed networks (NetworkInformationViewModels).
    /// </summary>
    public class RestoreNetworkListSelectionValuesConverter : CommandValuesConverter
    {
        protected override object Build(object[] values)
        {
            return new RestoreNetworkListSelectionValues((IDeviceSetupContext)values[0], (IEnumerable<NetworkInformationViewModel>)values[1]);
        }
    }

    /// <summary>
    /// CurrentOperation (the HTTP method), the endpoint (SerialEndpoint or HTTPEndpoint),
    /// CommandBody, the selected device (a DeviceModel).
    /// </summary>
    public class TestDeviceCommandValuesConverter : CommandValuesConverter
    {
        protected override object Build(object[] values)
        {
            return new TestDeviceCommandValues((string)values[0], (string)values[1], (string)values[2], (DeviceModel)values[3]);
        }
    }

    /// <summary>
    /// The selected device (a DeviceModel), SelectedLogLevel, LoggerPassword.
    /// </summary>
    public class UpdateLoggerValuesConverter : CommandValuesConverter
    {
        protected override object Build(object[] values)
        {
            return new UpdateLoggerValues((DeviceModel)values[0], new LoggerConfigData { level = (LogLevel)values[1], password = (string)values[2] });
        }
    }

    /// <summary>
    /// UpdateFilePath, DeviceVM.
    /// </summary>
    public class FirmwareUpdateValuesConverter : CommandValuesConverter
    {
        protected override object Build(object[] values)
        {
            return new FirmwareUpdateValues((string)values[0], (IDeviceViewModel)values[1]);
        }
    }

    /// <summary>
    /// Device (the ManageDesignsDeviceViewModel), the file row (an SftpFileViewModel).
    /// </summary>
    public class DeviceSftpFileValuesConverter : CommandValuesConverter
    {
        protected override object Build(object[] values)
        {
            return new DeviceSftpFileValues((ManageDesignsDeviceViewModel)values[0], (SftpFileViewModel)values[1]);
        }
    }
}
