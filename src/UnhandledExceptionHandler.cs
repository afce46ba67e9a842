/*
 * Sends process-wide unhandled exceptions and unobserved task exceptions to the plugin log. Handle
 * only adds the handlers, so each call registers them again and each exception is then logged once
 * per call.
 */
using System;
using System.Threading.Tasks;

namespace Brarovo.Front.Api.PrideNix
{
    public class UnhandledExceptionHandler
    {
        internal static void Handle()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }
        
        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            PluginContext.Log.Error("Unobserver exception in task scheduler", e.Exception);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            PluginContext.Log.Error("Unhandled exception in app domain", (Exception) e.ExceptionObject);
        }
    }
}
