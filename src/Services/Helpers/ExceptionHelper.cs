/*
 * Logs exceptions to the plugin's debug log and posts UI error messages under the plugin name.
 * Aggregate exceptions are unwrapped before they are logged.
 */
using Brarovo.Front.Api.PrideNix.Extension;
using System;

namespace Brarovo.Front.Api.PrideNix.Services.Helpers
{
    public static class ExceptionHelper
    {
        public static void ShowUiNotification(string message)
        {
            PluginContext.Operations.AddErrorMessage(message, PluginConfigSettings.PluginName);
        }

        public static void Handle(Exception ex)
        {
            // GetBaseException walks down through aggregates that have a single inner exception,
            // so only the root cause is logged rather than the wrapper.
            if (ex is AggregateException)
            {
                HandleException(ex.GetBaseException());

                return;
            }

            HandleException(ex);
        }

        private static void HandleException(Exception ex)
        {
            // The three branches currently make the same logging call, so adding a case only
            // matters if its body changes.
            switch (ex)
            {
                case UserDefinedException _:
                    PluginLog.DebugError(PluginContext.Log, ex);
                    break;
                case System.Net.WebSockets.WebSocketException _:
                    PluginLog.DebugError(PluginContext.Log, ex);
                    break;
                default:
                    PluginLog.DebugError(PluginContext.Log, ex);
                    break;
            }
        }
    }
}
