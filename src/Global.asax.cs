using Ixvera.Ctlrsvc.FileExchanger.UploadConfig;
using Ixvera.Proglibs.Dus;
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Http;

namespace Ixvera.Ctlrsvc.FileExchanger
{
    /// <summary>
    /// Hosts the service: sets up tracing, Web API and dependency injection, then prepares the
    /// upload folders before the first request is served.
    /// </summary>
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            Dus.Init("FileExchangerAPI");
            Dus.Trace2("Starting FileExchangerAPI");

            // Register the custom configuration on GlobalConfiguration.
            GlobalConfiguration.Configuration.ConfigureWebApi();

            // Call EnsureInitialized to lock the configuration and allow all changes to be done in code.
            GlobalConfiguration.Configuration.EnsureInitialized();

            // Create and clean upload folders configured in UploadConfigurations.json
            CreateAndCleanUploadFolders();         
        }

        /// <summary>
        /// Runs once at startup, so any file left in an upload folder from an earlier run is
        /// deleted; only top-level files are removed, subfolders stay as they are.
        /// </summary>
        private void CreateAndCleanUploadFolders()
        {
            // Read all configured upload paths
            foreach (string uploadPath in UploadConfigReader.GetInstance(new ServerPathProvider()).GetUploadPaths())
            {
                // Create Upload folder
                if (!Directory.Exists(uploadPath))
                {
                    Dus.Trace2($"Upload folder created {uploadPath}");
                    Directory.CreateDirectory(uploadPath);
                }
                else // Clean Upload folder
                {
                    Dus.Trace2("Cleaning upload folder");
                    // A file that is locked or cannot be deleted throws here and stops the rest of
                    // startup.
                    foreach (var fileToDelete in Directory.GetFiles(uploadPath))
                    {
                        File.Delete(fileToDelete);
                    }
                }
            }
        }

        /// <summary>
        /// Logs the base exception to both trace and syslog, then clears it so the application
        /// keeps running instead of showing the error page.
        /// </summary>
        protected void Application_Error(Object sender, EventArgs e)
        {
            // On application error, dump trace, syslog, and clear the error.
            Dus.Trace1("An unhandled error occurred.");
            // Null-conditional calls keep this handler from throwing when Server or the last error
            // is missing.
            var lastException = Server?.GetLastError()?.GetBaseException();
            string lastError = $"LastError: {lastException?.ToString()}";
            Dus.Trace1(lastError);
            Dus.SyslogMessage(lastError);

            // Clear the error and keep the application running.
            Server?.ClearError();
        }

        protected void Application_End(Object sender, EventArgs e)
        {
            Dus.Trace1("FileExchangerAPI application ended.");
        }
    }

    /// <summary>
    /// Extensions to supplement standard WebApi configurations.
    /// </summary>
    public static class WebApiConfig
    {
        /// <summary>
        /// Overall configuration.
        /// </summary>
        public static void ConfigureWebApi(this HttpConfiguration config)
        {
            // Define the DI container, and resolve.
            var container = App_Start.UnityConfig.GetConfiguredContainer();
            // The resolver has to be set before routes are mapped, so controllers built for those
            // routes get their constructor dependencies from Unity.
            config.DependencyResolver = new App_Start.UnityResolver(container);

            // Invoke last, after DI specifics.
            config.MapHttpAttributeRoutes();
        }
    }
}
