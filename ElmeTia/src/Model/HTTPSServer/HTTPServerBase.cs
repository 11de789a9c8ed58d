/*
 * Shares the listen, stop and dispose logic of both servers. Run starts Ceen's listener in a
 * background task on every local interface with a shared cancellation token, and Dispose cancels
 * that token, waits for the task to end and then releases both. Stop is the same as Dispose, so a
 * stopped server cannot be started again.
 */
namespace ElmeTia.Model.HTTPSServer {
  using System;
  using System.Net;
  using System.Threading;
  using System.Threading.Tasks;
  using ElmeTia.Logging;
  using Ceen;
  using Ceen.Httpd;
  using Log = ElmeTia.Logging.Log;


  public interface IHTTPServer : IDisposable {
    void Run();
    void Stop();
  }

  public abstract class HTTPServerBase : IHTTPServer {


    /// <summary>
    /// Created once per server; it is disposed on the first Dispose, so any later Run would hand a
    /// disposed source to the listener.
    /// </summary>
    private readonly CancellationTokenSource cts;

    private Task listenTask;

    /// <summary>
    /// Makes repeated Dispose or Stop calls do nothing after the first.
    /// </summary>
    private bool disposed;

    public abstract void Run();

    public HTTPServerBase() {
      this.cts = new CancellationTokenSource();

    }

    /// <inheritdoc cref="IHTTPServer.Dispose"/>
    public void Dispose() {
      this.Dispose(true);
    }

    /// <inheritdoc cref="Stop"/>
    public void Stop() {
      this.Dispose();
    }


    protected virtual void Dispose(bool disposing) {
      if(disposing && !this.disposed) {
        this.disposed = true;
        this.cts?.Cancel();
        // The wait cannot throw, because the listen task catches every exception itself; if Run
        // was never called the null checks skip these steps.
        this.listenTask?.Wait();
        this.listenTask?.Dispose();
        this.cts?.Dispose();
      }
    }

    /// <summary>
    /// Returns at once; a listener that fails to bind or crashes is only logged, never reported to
    /// the caller.
    /// </summary>
    protected void Run(ServerConfig config, int port, bool useSSL) {

      this.listenTask = Task.Run(async () => {
        try {
          await HttpServer.ListenAsync(
            new IPEndPoint(IPAddress.Any, port),
            useSSL,
            config,
            this.cts.Token
            );
        } catch(OperationCanceledException ex) {
          Log.Exception(ex, "Cancelled HTTP server listening");
        } catch(Exception ex) {
          Log.Exception(ex, "");
        }
      });
    }

    /// <summary>
    /// Ceen calls this logger for requests; only calls that ended with an exception are logged, on
    /// a thread-pool task, and all other calls return an already-finished task.
    /// </summary>
    protected Task LogExceptionCallback(IHttpContext context, Exception ex, DateTime started, TimeSpan duration) {
      if(ex != null) {
        return Task.Run(() => {
          Log.Exception(ex, "HTTP Server Exception");
        });
      }

      return Task.CompletedTask;
    }
  }
}
