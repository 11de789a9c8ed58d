/*
 * Turns requests from the HTTPS route modules into tracked background tasks and XML replies. Each
 * push, read or pull request wraps its arguments in a DeviceTaskBase subclass, adds it to a
 * lock-guarded list and returns the task's GUID as a string. Later task and cancel queries look
 * the task up by that string and drop it from the list once it has finished or been cancelled.
 * Listeners get progress through static events on the task classes, which this class's events
 * forward subscriptions to, while queue pushes are raised here directly. The connection handlers
 * build XML snapshots of the device and machine managers.
 */
namespace ElmeTia.Model.HTTPSServer {
  using ElmeTia.Logging;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Xml.Linq;
  using ElmeTia.Model.Brother;
  using System.IO;
  using ElmeTia.Model.Happy;
  using ElmeTia.Model.Interop;

  /// <summary> Handles calls from ESServer. Passes info about file being transferred to listeners. </summary>
  public class ESRequestHandler : IESRequestHandler {
    private readonly IDeviceManager deviceManager;
    private readonly IBrotherMachineManager brotherMachineManager;
    private readonly IHappyMachineManager happyMachineManager;
    private readonly IHappyMachineUploader happyMachineUploader;
    private readonly IBrotherHttpsClientFactory brotherHttpsClientFactory;
    private readonly IDesignConverter designConverter;
    private readonly INativeInteropInterface interopInterface;

    /// <summary>
    /// Guards every read and write of deviceTasks, because route modules may call the handler
    /// methods from different request threads at the same time.
    /// </summary>
    private readonly object deviceTasksLock;
    /// <summary>
    /// Holds tasks from creation until a task query sees them completed or faulted, or a cancel
    /// query removes them; a task that is never queried again stays here.
    /// </summary>
    private readonly List<DeviceTaskBase> deviceTasks;

    /// <summary>
    /// The event is reached through the type name, so it is static: a handler added here receives
    /// notifications from every DeviceUploadTask, not only those created by this instance, and
    /// stays attached until it is removed.
    /// </summary>
    public event EventHandler<FilePushedToDeviceEventArgs> FilePushedToDevice {
      add => DeviceUploadTask.FilePushedToDevice += value;
      remove => DeviceUploadTask.FilePushedToDevice -= value;
    }

    /// <summary>
    /// The only event this class raises itself; the others only forward subscriptions to static
    /// events on the task classes.
    /// </summary>
    public event EventHandler<FilePushedToQueueEventArgs> FilePushedToQueue;

    public event EventHandler<FileSystemReadFromDeviceEventArgs> FileSystemReadFromDevice {
      add => DeviceFileSystemTask.FileSystemReadFromDevice += value;
      remove => DeviceFileSystemTask.FileSystemReadFromDevice -= value;
    }

    public event EventHandler<FilePulledFromDeviceEventArgs> FilePulledFromDevice {
      add => DeviceDownloadTask.FilePulledFromDevice += value;
      remove => DeviceDownloadTask.FilePulledFromDevice -= value;
    }


    /// <summary>
    /// The dependencies are stored only to be passed into the machine-specific upload tasks and the
    /// connection listings; the task list starts empty.
    /// </summary>
    public ESRequestHandler(
      IDeviceManager deviceManager,
      IBrotherMachineManager brotherMachineManager,
      IHappyMachineManager happyMachineManager,
      IHappyMachineUploader happyMachineUploader,
      INativeInteropInterface interopInterface,
      IBrotherHttpsClientFactory brotherHttpsClientFactory,
      IDesignConverter designConverter) {
      this.deviceManager = deviceManager;
      this.brotherMachineManager = brotherMachineManager;
      this.happyMachineManager = happyMachineManager;
      this.happyMachineUploader = happyMachineUploader;
      this.brotherHttpsClientFactory = brotherHttpsClientFactory;
      this.designConverter = designConverter;
      this.interopInterface = interopInterface;

      this.deviceTasksLock = new object();
      this.deviceTasks = new List<DeviceTaskBase>();
    }

    /// <summary>
    /// Returns the found task's own query result, or an Unknown-state XML document if no tracked
    /// task has this GUID.
    /// </summary>
    public string HandleTransferTaskQuery(string taskGUID) {
      DeviceTaskBase foundTask = null;
      lock(this.deviceTasksLock) {
        // Compares against Guid.ToString(), which gives the lowercase hyphenated form, so a caller
        // must send the GUID exactly as HandleNewDefaultTask returned it; other casing or
        // formatting is not found.
        foundTask = this.deviceTasks.FirstOrDefault(activeTask => taskGUID == activeTask.GUID.ToString());
      }
      if(foundTask != null) {
        // A finished or faulted task is removed on the first query that sees it in that state, so
        // its final result is reported once and any later query for the same GUID gets the Unknown
        // reply.
        if(foundTask.IsFaulted || foundTask.IsCompleted) {
          lock(this.deviceTasksLock) {
            this.deviceTasks.Remove(foundTask);
          }
          if(foundTask.IsFaulted) {
            // Logs the inner exception, so the error recorded is the one wrapped inside the task's
            // exception rather than the wrapper.
            Log.Exception(foundTask.Exception.InnerException, "Device upload task failed.");
          }
        }
        // Runs outside the lock, so building the reply never blocks other requests from adding or
        // finding tasks.
        return foundTask.GetQueryResult();
      } else {
        // Example reply for an unknown GUID: a Root element holding TaskState set to Unknown and a
        // Message naming the GUID that was asked for.
        return new XDocument(
          new XElement(
            "Root",
              new XElement("TaskState", TaskState.Unknown),
              new XElement("Message", $"No task with GUID {taskGUID} exists")
          )
        ).ToString();
      }
    }

    /// <summary>
    /// Cancelling only removes the task from the tracked list and logs it; an unknown GUID is
    /// ignored without a reply, and later task queries for the GUID report Unknown.
    /// </summary>
    public void HandleCancelTaskQuery(string taskGUID) {
      lock(this.deviceTasksLock) {
        DeviceTaskBase foundTask = this.deviceTasks.FirstOrDefault(activeTask => taskGUID == activeTask.GUID.ToString());
        if(foundTask != null) {
          this.deviceTasks.Remove(foundTask);
          Log.Info($"Task with GUID {foundTask.GUID} has been cancelled.");
        }
      }
    }

    /// <summary>
    /// Unlike the machine-specific pushes below, this task gets none of the managers; its work is
    /// handed to FilePushedToDevice subscribers.
    /// </summary>
    public string HandleFilePushedToDevice(MemoryStream fileContents, string fileName, string deviceID, DesignConversionOptions fileOptions) {
      return HandleNewDefaultTask(new DeviceUploadTask(fileContents, fileName, deviceID, fileOptions));
    }

    /// <summary>
    /// Passes the Brother manager, HTTPS client factory, design converter and interop interface so
    /// the task can convert the design and send it on its own.
    /// </summary>
    public string HandleFilePushedToBrotherMachine(MemoryStream fileContents, string fileName, string machineID, DesignConversionOptions fileOptions) {
      return HandleNewDefaultTask(new BrotherMachineUploadTask(fileContents, fileName, machineID,  fileOptions, this.brotherMachineManager, this.brotherHttpsClientFactory, this.designConverter, this.interopInterface));
    }

    public string HandleFilePushedToHappyMachine(MemoryStream fileContents, string fileName, string machineID, DesignConversionOptions fileOptions) {
      return HandleNewDefaultTask(new HappyMachineUploadTask(fileContents, fileName, machineID, fileOptions, this.happyMachineManager, this.happyMachineUploader, this.designConverter, this.interopInterface));
    }

    /// <summary>
    /// Raised synchronously on the calling thread with no task or GUID; with no subscribers the
    /// file is dropped without any error.
    /// </summary>
    public void HandleFilePushedToQueue(MemoryStream fileContents, string fileName, DateTime dateModified) {
      FilePushedToQueue?.Invoke(this, new FilePushedToQueueEventArgs(fileContents, fileName, dateModified));
    }

    /// <summary>
    /// Returns the new task's GUID string; the device contents arrive later through the
    /// FileSystemReadFromDevice event.
    /// </summary>
    public string HandleFileSystemReadFromDevice(string deviceID) {
      return HandleNewDefaultTask(new DeviceFileSystemTask(deviceID));
    }

    /// <summary>
    /// The file names are handed to the task unchanged; the event arguments built from them later
    /// take a copy.
    /// </summary>
    public string HandleFilePulledFromDevice(string deviceID, IEnumerable<string> fileNames) {
      return HandleNewDefaultTask(new DeviceDownloadTask(deviceID, fileNames));
    }

    /// <summary>
    /// Lists every device whatever its network status; here ID holds device.Name and Tag holds
    /// device.ID, the reverse of the legacy listing, so swapping them changes what this route
    /// returns.
    /// </summary>
    public string HandleConnectionsV2() {
      return new XDocument(
        new XElement("ECDevices",
          this.deviceManager.Devices.Select(device =>
            new XElement("ECDevice",
              new XElement("ID", device.Name),
              new XElement("Tag", device.ID),
              new XElement("Status", (int)device.NetworkStatus),
              new XElement("MemoryAvailable", device.MemoryAvailable),
              new XElement("RotateDesign", device.RotateDesign),
              new XElement("OutputFileTypeDescription", device.OutputFileType.Description),
              new XElement("OutputFileTypeExtension", device.OutputFileType.Extension)
            )
          )
        )
      ).ToString();
    }

    /// <summary>
    /// Adds a Machines section for the Brother manager beside the devices, and unlike the V2
    /// listing puts the real ID under ID and the name under Name.
    /// </summary>
    public string HandleConnectionsV3() {
      return new XDocument(
        new XElement("Connections",
          new XElement("ECDevices",
            this.deviceManager.Devices.Select(device =>
              new XElement("ECDevice",
                new XElement("ID", device.ID),
                new XElement("Name", device.Name),
                new XElement("NetworkStatus", (int)device.NetworkStatus),
                new XElement("MemoryAvailable", device.MemoryAvailable),
                new XElement("RotateDesign", device.RotateDesign),
                new XElement("OutputFileTypeDescription", device.OutputFileType.Description),
                new XElement("OutputFileTypeExtension", device.OutputFileType.Extension)
              )
            )
          ),
          new XElement("Machines",
            this.brotherMachineManager.Machines.Select(machine => 
              new XElement("Machine",
                new XElement("Name", machine.Name),
                new XElement("ID", machine.ID),
                new XElement("NetworkStatus", (int)machine.NetworkStatus),
                new XElement("MemoryAvailable", machine.MemoryAvailable),
                new XElement("RotateDesign", machine.RotateDesign),
                new XElement("OutputFileTypeDescription", machine.OutputFileType.Description),
                new XElement("OutputFileTypeExtension", machine.OutputFileType.Extension)
              )
            )
          )
        )
      ).ToString();
    }

    /// <summary>
    /// Splits machines into BrotherMachines and HappyMachines sections; Happy machine entries carry
    /// no MemoryAvailable element.
    /// </summary>
    public string HandleConnectionsV4() {
      return new XDocument(
        new XElement("Connections",
          new XElement("ECDevices",
            this.deviceManager.Devices.Select(device =>
              new XElement("ECDevice",
                new XElement("ID", device.ID),
                new XElement("Name", device.Name),
                new XElement("NetworkStatus", (int)device.NetworkStatus),
                new XElement("MemoryAvailable", device.MemoryAvailable),
                new XElement("RotateDesign", device.RotateDesign),
                new XElement("OutputFileTypeDescription", device.OutputFileType.Description),
                new XElement("OutputFileTypeExtension", device.OutputFileType.Extension)
              )
            )
          ),
          new XElement("BrotherMachines",
            this.brotherMachineManager.Machines.Select(machine => 
              new XElement("Machine",
                new XElement("Name", machine.Name),
                new XElement("ID", machine.ID),
                new XElement("NetworkStatus", (int)machine.NetworkStatus),
                new XElement("MemoryAvailable", machine.MemoryAvailable),
                new XElement("RotateDesign", machine.RotateDesign),
                new XElement("OutputFileTypeDescription", machine.OutputFileType.Description),
                new XElement("OutputFileTypeExtension", machine.OutputFileType.Extension)
              )
            )
          ),
          new XElement("HappyMachines",
            this.happyMachineManager.Machines.Select(machine => 
              new XElement("Machine",
                new XElement("Name", machine.Name),
                new XElement("ID", machine.ID),
                new XElement("NetworkStatus", (int)machine.NetworkStatus),
                new XElement("RotateDesign", machine.RotateDesign),
                new XElement("OutputFileTypeDescription", machine.OutputFileType.Description),
                new XElement("OutputFileTypeExtension", machine.OutputFileType.Extension)
              )
            )
          )
        )
      ).ToString();
    }



    /// <summary>
    /// The only listing that filters by status: devices not in the Connected state are left out,
    /// and each entry carries only ID, Tag and MemoryAvailable.
    /// </summary>
    public string HandleLegacyConnections() {
      IEnumerable<DeviceModel> availableDevices = this.deviceManager.Devices.Where(device => device.NetworkStatus == MachineConnectionNetworkStatus.Connected);
      return new XDocument(
        new XElement("ECDevices",
          availableDevices.Select(device =>
            new XElement("ECDevice",
              new XElement("ID", device.ID),
              new XElement("Tag", device.Name),
              new XElement("MemoryAvailable", device.MemoryAvailable)
            )
          )
        )
      ).ToString();
    }

    /// <summary>
    /// Every push, read and pull request goes through here, so any new task type must be added this
    /// way to be visible to task and cancel queries.
    /// </summary>
    private string HandleNewDefaultTask(DeviceTaskBase transferTask) {
      lock (this.deviceTasksLock) {
        this.deviceTasks.Add(transferTask);
      }
      // Interpolating the Guid gives the same default string form that the query methods compare
      // against.
      return $"{transferTask.GUID}";
    }
  }

  /// <summary>
  /// Shape of a JSON device event; Newtonsoft throws on deserialising if any of id, deviceId, time
  /// or type is missing.
  /// </summary>
  internal class EventData {
    [Newtonsoft.Json.JsonProperty(Required = Newtonsoft.Json.Required.Always)]
    public int id;
    [Newtonsoft.Json.JsonProperty(Required = Newtonsoft.Json.Required.Always)]
    public string deviceId;
    [Newtonsoft.Json.JsonProperty(Required = Newtonsoft.Json.Required.Always)]
    public string time;
    [Newtonsoft.Json.JsonProperty(Required = Newtonsoft.Json.Required.Always)]
    public string type;
    /// <summary>
    /// Optional and not required by the serializer; it is filled either from a supplemental key or
    /// through the message key below.
    /// </summary>
    public string supplemental;
    public string DeviceIPAddress { get; set; }
    /// <summary>
    /// Newtonsoft reads the private setter because of the attribute, so a JSON message value is
    /// written into supplemental; if both keys are present, whichever is read later wins.
    /// </summary>
    [Newtonsoft.Json.JsonProperty(PropertyName = "message")]
    private string debugMessage { set => supplemental = value; }
  }

  /// <summary>
  /// Carries the uploaded file and its target device plus callbacks for progress, total size, state
  /// and completion.
  /// </summary>
  public class FilePushedToDeviceEventArgs : EventArgs {
    public MemoryStream FileContents { get; }
    public string FileName { get; }
    public string DeviceID { get; }
    public DesignConversionOptions FileOptions { get; }
    public Action<ulong> ProgressCallback { get; }
    public Action<long> TotalFileSizeCallback { get; }
    public Action<TaskState> UploadStateCallback { get; }
    public Action FileUploadCompletedCallback { get; }
    /// <summary>
    /// The parameter order puts uploadStateCallback before totalFileSizeCallback, which differs
    /// from the property order, so callers must match arguments by position with care.
    /// </summary>
    public FilePushedToDeviceEventArgs(MemoryStream fileContents, string fileName, string deviceID, DesignConversionOptions fileOptions, Action<ulong> progressCallback, Action<TaskState> uploadStateCallback, Action<long> totalFileSizeCallback, Action fileUploadCompletedCallback) {
      FileContents = fileContents;
      FileName = fileName;
      DeviceID = deviceID;
      FileOptions = fileOptions;
      ProgressCallback = progressCallback;
      UploadStateCallback = uploadStateCallback;
      TotalFileSizeCallback = totalFileSizeCallback;
      FileUploadCompletedCallback = fileUploadCompletedCallback;
    }
  }

  /// <summary>
  /// Carries only the file, its name and its modified date; no callbacks, since queue pushes create
  /// no task to report on.
  /// </summary>
  public class FilePushedToQueueEventArgs : EventArgs {
    public MemoryStream FileContents { get; }
    public string FileName { get; }
    public DateTime DateModified { get; }
    public FilePushedToQueueEventArgs(MemoryStream fileContents, string fileName, DateTime dateModified) {
      FileContents = fileContents;
      FileName = fileName;
      DateModified = dateModified;
    }
  }

  /// <summary>
  /// Carries the target device and the callbacks for read state and for the device contents, which
  /// take three strings.
  /// </summary>
  public class FileSystemReadFromDeviceEventArgs : EventArgs {
    public string DeviceID { get; }
    public Action<string, string, string> DeviceContentsCallback { get; }
    public Action<TaskState> ReadStateCallback { get; }
    public FileSystemReadFromDeviceEventArgs(string deviceID, Action<TaskState> readStateCallback, Action<string, string, string> deviceContentsCallback) {
      DeviceID = deviceID;
      ReadStateCallback = readStateCallback;
      DeviceContentsCallback = deviceContentsCallback;
    }
  }

  /// <summary>
  /// Carries the device, the requested file names and callbacks for progress, total size, download
  /// target, completed groups and state.
  /// </summary>
  public class FilePulledFromDeviceEventArgs : EventArgs {
    public List<string> FileNames { get; }
    public string DeviceID { get; }
    public Action<ulong> ProgressCallback { get; }
    public Action<long> TotalFileSizeCallback { get; }
    public Action<string> FileDownloadTargetCallback { get; }
    public Action<DownloadGroup> FileDownloadCompletedCallback { get; }
    public Action<TaskState> DownloadStateCallback { get; }
    public FilePulledFromDeviceEventArgs(string deviceID, IEnumerable<string> fileNames, Action<ulong> progressCallback, Action<long> totalFileSizeCallback, Action<string> fileDownloadTargetCallback, Action<DownloadGroup> fileDownloadCompletedCallback, Action<TaskState> downloadStateCallback) {
      // Copies the names into a new list, so later changes to the caller's sequence do not affect
      // the task; a null sequence makes the List constructor throw.
      FileNames = new List<string>(fileNames);
      DeviceID = deviceID;
      ProgressCallback = progressCallback;
      TotalFileSizeCallback = totalFileSizeCallback;
      FileDownloadTargetCallback = fileDownloadTargetCallback;
      FileDownloadCompletedCallback = fileDownloadCompletedCallback;
      DownloadStateCallback = downloadStateCallback;
    }
  }



}
