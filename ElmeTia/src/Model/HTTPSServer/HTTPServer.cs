/*
 * Runs the plain HTTP listener that takes device event posts on the ServerPort setting. It
 * registers two route modules sharing one authenticator and otherwise follows HTTPSServer: Run
 * checks the port and starts a listener without TLS, and disposing returns each module to the
 * factory.
 */
namespace ElmeTia.Model.HTTPSServer {
  using System;
  using System.Collections.Generic;
  using ElmeTia.Model.HTTPSServer.Modules;
  public  class HTTPServer : HTTPServerBase {

    private readonly IHttpModuleFactory moduleFactory;
    private readonly Ceen.Httpd.ServerConfig config;

    private readonly Dictionary<string, Ceen.IHttpModule> modules;

    private readonly int port;


    public HTTPServer(
      IDeviceListenerEventManager deviceEventManager, 
      IApplicationSettingsProvider settingsProvider, 
      IHttpModuleFactory moduleFactory,
      IHTTPRequestAuthenticator requestAuthenticator) {
      this.port = settingsProvider.ServerPort;
      this.moduleFactory = moduleFactory;
      // Unlike the HTTPS server, this leaves Ceen's multipart parsing at its default.
      this.config = new Ceen.Httpd.ServerConfig()
        .AddLogger(LogExceptionCallback);

      this.modules = new Dictionary<string, Ceen.IHttpModule> {
        { "/api/event", moduleFactory.Create<DeviceBusinessEventModule>(requestAuthenticator) },
        { "/api/debug", moduleFactory.Create<DeviceDebugEventModule>(requestAuthenticator)},
      };
      foreach(var module in this.modules) {
        this.config.AddRoute(module.Key, module.Value);
      }
    }

    public override void Run() {
      if(port == -1 || port > 65535)
        throw new InvalidOperationException("Cannot run HTTPServer before HTTPServer.Port has been set to a valid port.");

      // False selects plain HTTP, so no certificate is needed on this config.
      base.Run(this.config, this.port, false);
    }

    protected override void Dispose(bool disposing) {
      if(disposing) {
        foreach(var module in modules.Values)
          this.moduleFactory.Destroy(module);
      }

      base.Dispose(disposing);
    }
  }
}
