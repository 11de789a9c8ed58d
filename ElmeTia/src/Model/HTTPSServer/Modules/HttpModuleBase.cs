using ElmeTia.Logging;
using System;
using System.Text;
using System.Threading.Tasks;

namespace ElmeTia.Model.HTTPSServer.Modules
{
    /// <summary>
    /// Base implementation for <see cref="Ceen.IHttpModule"/> that validates the request and handles authentication.
    /// </summary>
    public abstract class HttpModuleBase: Ceen.IHttpModule
    {
        /// <summary>
        /// The <see cref="IHTTPRequestAuthenticator"/> used to authenticate HTTP(S) Requests.
        /// </summary>
        private readonly IHTTPRequestAuthenticator requestAuthenticator;

        /// <summary>
        /// Every module checks requests through this authenticator before its handler runs.
        /// </summary>
        public HttpModuleBase(IHTTPRequestAuthenticator requestAuthenticator) => this.requestAuthenticator = requestAuthenticator;

        /// <summary>
        /// Handles running the request handler, with request validation and authentication, and sends the proper status back.
        /// </summary>
        /// <param name="request">The request to run the handler with.</param>
        /// <returns>The result of the handler.</returns>
        protected abstract Task<(string, Ceen.HttpStatusCode)> RunHandlerAsync(Ceen.IHttpRequest request);

        /// <inheritdoc cref="Ceen.IHttpModule.HandleAsync(Ceen.IHttpContext)"/>
        public virtual async Task<bool> HandleAsync(Ceen.IHttpContext context)
        {
            try
            {
                // Failed authentication gives 403, and the handler is never called.
                if (!requestAuthenticator.Authenticate(context.Request))
                    context.Response.StatusCode = Ceen.HttpStatusCode.Forbidden;
                else
                {
                    (string result, Ceen.HttpStatusCode responseStatus) = await RunHandlerAsync(context.Request);
                    context.Response.StatusCode = responseStatus;
                    // A null or empty result sends the status with no body; any other result is
                    // written as UTF-8 plain text.
                    if (!string.IsNullOrEmpty(result))
                        await context.Response.WriteAllAsync(Encoding.UTF8.GetBytes(result), "text/plain");
                }
            }
            catch (HttpException e)
            {
                Log.Exception(e);
                // The handler's chosen status is sent back, so throwing HttpException is how
                // handlers return non-200 errors.
                context.Response.StatusCode = (Ceen.HttpStatusCode)e.StatusCode;
            }
            catch (Exception e)
            {
                Log.Exception(e);
                context.Response.StatusCode = Ceen.HttpStatusCode.InternalServerError;
            }
            // The request counts as handled on every path, including failures, since the status
            // has already been set.
            return true;
        }
    }
}
