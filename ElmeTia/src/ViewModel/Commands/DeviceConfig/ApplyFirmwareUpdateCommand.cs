/*
 * Sends a firmware update file to one device and starts the update there. CanExecute allows the
 * command only for a file path that holds a dotted version number and ends with the product's
 * firmware extension. Apply then checks that the file exists and asks for confirmation.
 * UploadAndStartUpdate uploads the file through another command and sends the firmware update
 * request. Only when both steps succeed is the device marked as updating, saved to the database
 * and a progress window shown; every other path reports failure.
 */
using ElmeTia.Logging;
using ElmeTia.Model;
using ElmeTia.Model.Database;
using ElmeTia.Model.DeviceAPI;
using ElmeTia.Model.Product;
using ElmeTia.Utilities;
using ElmeTia.View;
using DraneZa;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using MessageBox = ElmeTia.Utilities.MessageBox;

namespace ElmeTia.ViewModel.Commands.DeviceConfig
{
	/// <summary>
	/// Command to apply a firmware update file to the device.
	/// </summary>
	public class ApplyFirmwareUpdateCommand : CallbackRelayCommand<FirmwareUpdateValues>
	{
		private readonly IViewFactory viewFactory;
		private readonly IDatabase database;
		private readonly IDeviceCommandFactory commandFactory;
		private readonly IRelayCommandManager relayCommandManager;
		private readonly IDeviceProdDiff deviceProdDiff;
		private readonly IWaitCursorFactory waitCursorFactory;

		public ApplyFirmwareUpdateCommand(IViewFactory viewFactory, IDatabase database, IDeviceCommandFactory commandFactory,
			IRelayCommandManager relayCommandManager, IDeviceProdDiff deviceProdDiff, IWaitCursorFactory waitCursorFactory)
		{
			this.viewFactory = viewFactory;
			this.database = database;
			this.commandFactory = commandFactory;
			this.relayCommandManager = relayCommandManager;
			this.deviceProdDiff = deviceProdDiff;
			this.waitCursorFactory = waitCursorFactory;

			execute = Apply;
			canExecute = CanExecute;
		}

		public static string GetFirmwareVersion(string fileName)
		{
			// Takes the first run of three dot-separated digit groups. For example,
			// "fw_2.10.3_x.bin" gives "2.10.3"; a name without such a run gives null.
			Match match = Regex.Match(fileName, @"\d+\.\d+\.\d+");
			if (!match.Success)
			{
				return null;
			}
			return match.Value;
		}

		private bool CanExecute(FirmwareUpdateValues values)
		{
			// The extension check uses plain string equality. It is therefore case-sensitive and
			// must include the leading dot that Path.GetExtension returns.
			return values != null && values.UpdateFilePath != null && values.DeviceVM != null &&
					 GetFirmwareVersion(values.UpdateFilePath) != null &&
					 Path.GetExtension(values.UpdateFilePath) == deviceProdDiff.FirmwareUpdateFileExtension;
		}

		private void Apply(FirmwareUpdateValues values)
		{
			// CanExecute checks only the path text, so the file itself is looked for here.
			if (!File.Exists(values.UpdateFilePath))
			{
				MessageBox.ShowError(ResManager.GetFormattedString(StrKeys.IDS_UPDATE_FILE_NOT_EXISTS, values.UpdateFilePath));
				NotifyCommandCompleted(false);
				return;
			}

			// Anything but Yes cancels. The apply-all command, by contrast, stops only on No.
			if (MessageBox.ShowConfirmation(ResManager.GetString(StrKeys.IDS_WARN_FILES_LOST_FIRMWARE_UPDATE),
					 ResManager.GetString(StrKeys.IDS_CONFIRM)) != MessageBoxResult.Yes)
			{
				NotifyCommandCompleted(false);
				return;
			}

			if (UploadAndStartUpdate(values.DeviceVM.Model, values.UpdateFilePath))
			{
				string description = ResManager.GetFormattedString(StrKeys.IDS_UPDATING_DEVICE_DESCRIPTION, values.DeviceVM.ID);
				IUpdatingProgressView progressView = viewFactory.CreateUpdatingProgressView(description,
					ResManager.GetString(StrKeys.IDS_UPDATING), values.DeviceVM.ID);
				LifetimeManagement.DestroyOnClose(progressView, viewFactory);
				progressView.ShowWindow();
				NotifyCommandCompleted(true);
			}
			else
			{
				NotifyCommandCompleted(false);
			}
		}

		private bool UploadAndStartUpdate(DeviceModel model, string filePath)
		{
			Log.Info($"Applying update {filePath} to device.");
			DeviceUploadFileValues uploadArgs = new DeviceUploadFileValues(model, filePath);
			// The upload runs as a separate command through the relay command manager. A false
			// result returns at once, so the update request is never sent.
			if (!relayCommandManager.RunCallbackCommand<DeviceUploadFileCommand, DeviceUploadFileValues>(uploadArgs))
			{
				return false;
			}

			using (waitCursorFactory.CreateWaitCursor())
			{
				if (StartDeviceUpdateProcess(model, filePath))
				{
					// IsUpdating is set and saved only after the update request was sent without
					// an exception.
					model.IsUpdating = true;
					database.InsertOrUpdateDevice(model);
					return true;
				}
			}

			return false;
		}

		private bool StartDeviceUpdateProcess(DeviceModel model, string filePath)
		{
			Log.Info($"Starting firmware update process on the device");

			string fileName = Path.GetFileName(filePath);

			// Both values come from the bare file name. For example, a path ending in
			// "fw_2.10.3.bin" sends version "2.10.3" and file name "fw_2.10.3.bin".
			FirmwareUpdateConfigData data = new FirmwareUpdateConfigData
			{
				fwVersion = GetFirmwareVersion(fileName),
				filename = Path.GetFileName(fileName)
			};

			try
			{
				var response = commandFactory.MakeFirmwareUpdate(model, data).Execute(true);
				Log.Info($"Firmware update command sent. Status code: {(int)response.Result}");
				return true;
			}
			catch (Exception e)
			{
				// Unlike the HttpException-only catches in the other apply commands, any exception
				// here is shown to the user and turned into a false result.
				MessageBox.ShowError(ResManager.GetFormattedString(StrKeys.IDS_UPDATE_FAILED_TO_START, e.Message));
				Log.Exception(e);
				return false;
			}
		}
	}
}
