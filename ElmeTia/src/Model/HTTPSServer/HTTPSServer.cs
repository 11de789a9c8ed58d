/*
 * Runs the TLS listener that serves the client-facing API through Ceen. The constructor builds one
 * route module per path from the factory and registers every path with the server config before
 * attaching the certificate. Run then starts listening on the configured secure port, and
 * disposing hands each module back to the factory before stopping the listener.
 */
namespace ElmeTia.Model.HTTPSServer {
  using System.Collections.Generic;
  using ElmeTia.Model.HTTPSServer.Modules;
  using ElmeTia.Model.Security;

  public class HTTPSServer : HTTPServerBase {

    private readonly IHttpModuleFactory moduleFactory;
    /// <summary>
    /// Built once in the constructor and reused by Run; routes and the certificate must be set on
    /// it before Run starts listening.
    /// </summary>
    private readonly Ceen.Httpd.ServerConfig config;

    /// <summary>
    /// Kept after registration so Dispose can return each module to the factory.
    /// </summary>
    private readonly Dictionary<string, Ceen.IHttpModule> modules;

    private readonly int port;

    public HTTPSServer(
      IESRequestHandler esEventHandler, 
      IKeyStorage keyStorage, 
      IApplicationSettingsProvider settingsProvider,
      IHttpModuleFactory moduleFactory,
      IHTTPRequestAuthenticator requestAuthenticator,
      IHTTPRequestAuthenticator legacyRequestAuthenticator) {
      this.port = settingsProvider.SecureServerPort;
      this.moduleFactory = moduleFactory;
      // Errors from request handling are routed to the shared exception logger in HTTPServerBase.
      this.config = new Ceen.Httpd.ServerConfig {
        AutoParseMultipartFormData = false      // we don't use this feature and it breaks our app when deserializing larger design files
      }.AddLogger(LogExceptionCallback);

      // Unversioned paths use the legacy authenticator while every versioned path uses the other
      // one; brotherPush is added at v3 and happyPush only at v4. Each entry gets its own module
      // instance, and a repeated path would make the dictionary initializer throw.
      this.modules = new Dictionary<string, Ceen.IHttpModule>() {
        { "/connections", moduleFactory.Create<IConnectionsModule>(legacyRequestAuthenticator)},
        { "/task", moduleFactory.Create<TaskQueryModule>(legacyRequestAuthenticator)},
        { "/queuePush", moduleFactory.Create<QueuePushModule>(legacyRequestAuthenticator)},

        // this route handles the post file request
        { "/devicePush", moduleFactory.Create<DevicePushModule>(legacyRequestAuthenticator)},

        // this route handles reads from the device which does not make a change to the device like requesting a list of files
        { "/deviceRead", moduleFactory.Create<DeviceReadModule>(legacyRequestAuthenticator)},

        { "/devicePull", moduleFactory.Create<DevicePullModule>(legacyRequestAuthenticator)},
        { "/taskCancel", moduleFactory.Create<TaskCancelModule>(legacyRequestAuthenticator)},
        { "/v2/connections", moduleFactory.Create<ConnectionsModuleV2>(requestAuthenticator)},
        { "/v2/task", moduleFactory.Create<TaskQueryModule>(requestAuthenticator)},
        { "/v2/queuePush", moduleFactory.Create<QueuePushModule>(requestAuthenticator)},
        { "/v2/devicePush", moduleFactory.Create<DevicePushModule>(requestAuthenticator)},
        { "/v2/deviceRead", moduleFactory.Create<DeviceReadModule>(requestAuthenticator)},
        { "/v2/devicePull", moduleFactory.Create<DevicePullModule>(requestAuthenticator)},
        { "/v2/taskCancel", moduleFactory.Create<TaskCancelModule>(requestAuthenticator)},
        { "/v3/connections", moduleFactory.Create<ConnectionsModuleV3>(requestAuthenticator)},
        { "/v3/task", moduleFactory.Create<TaskQueryModule>(requestAuthenticator)},
        { "/v3/queuePush", moduleFactory.Create<QueuePushModule>(requestAuthenticator)},
        { "/v3/devicePush", moduleFactory.Create<DevicePushModule>(requestAuthenticator)},
        { "/v3/brotherPush", moduleFactory.Create<BrotherMachinePushModule>(requestAuthenticator)},
        { "/v3/deviceRead", moduleFactory.Create<DeviceReadModule>(requestAuthenticator)},
        { "/v3/devicePull", moduleFactory.Create<DevicePullModule>(requestAuthenticator)},
        { "/v3/taskCancel", moduleFactory.Create<TaskCancelModule>(requestAuthenticator)},
        { "/v4/connections", moduleFactory.Create<ConnectionsModuleV4>(requestAuthenticator)},
        { "/v4/task", moduleFactory.Create<TaskQueryModule>(requestAuthenticator)},
        { "/v4/queuePush", moduleFactory.Create<QueuePushModule>(requestAuthenticator)},
        { "/v4/devicePush", moduleFactory.Create<DevicePushModule>(requestAuthenticator)},
        { "/v4/brotherPush", moduleFactory.Create<BrotherMachinePushModule>(requestAuthenticator)},
        { "/v4/happyPush", moduleFactory.Create<HappyMachinePushModule>(requestAuthenticator)},
        { "/v4/deviceRead", moduleFactory.Create<DeviceReadModule>(requestAuthenticator)},
        { "/v4/devicePull",moduleFactory.Create<DevicePullModule>(requestAuthenticator)},
        { "/v4/taskCancel", moduleFactory.Create<TaskCancelModule>(requestAuthenticator)}
      };

      foreach(var module in this.modules) {
        this.config.AddRoute(module.Key, module.Value);
      }
      // Read from key storage once at construction, so a certificate stored later is not picked up
      // until a new server is built.
      this.config.SSLCertificate = keyStorage.HubHTTPSCertificate;
    }

    public override void Run() {
      // Rejects -1 and values above 65535, the highest TCP port, before any listening starts.
      if(port == -1 || port > 65535)
        throw new System.InvalidOperationException("Cannot run HTTPServer before HTTPServer.Port has been set to a valid port.");

      // Passing true makes the base listener serve TLS with the certificate set above.
      base.Run(this.config, this.port, true);
    }
    protected override void Dispose(bool disposing) {
      if(disposing) {
        // Modules are destroyed before the base Dispose cancels and waits for the listener.
        foreach(var module in modules.Values)
          this.moduleFactory.Destroy(module);
      }

      base.Dispose(disposing);
    }
  }

}
