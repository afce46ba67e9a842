/*
 * The plugin's entry point. Its constructor sets up exception logging, a plugins-menu button, the
 * WebSocket RPC services, the remains observer, the cheque-printing handler and the delivery-order
 * subscriptions. Each disposable is added to a list that Dispose releases. The order matters:
 * services start before the five-second wait, and remains are sent only after it. Any exception is
 * passed to ExceptionHelper.Handle, and whatever was added before the failure is still released by
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Brarovo.Front.Api.Attributes;
using Brarovo.Front.Api.PrideNix.Extension;
using Brarovo.Front.Api.PrideNix.Remains;
using Brarovo.Front.Api.PrideNix.Resources;
using Brarovo.Front.Api.PrideNix.Services.Helpers;

namespace Brarovo.Front.Api.PrideNix
{
    [PluginLicenseModuleId(21016318)]
    public class PrideNix : IFrontPlugin
    {
        private readonly WebSocketRpcManager _webSocketRpcManager;
        private readonly List<IDisposable> _disposables = new List<IDisposable>();
        private readonly ILog _log = PluginContext.Log;

        public PrideNix()
        {
            _log.StartMethod();
            try
            {
                UnhandledExceptionHandler.Handle();

                AddShowInfoButton();
                
                _webSocketRpcManager = WebSocketRpcManager.Current;
                _webSocketRpcManager.StartServices();
                _disposables.Add(_webSocketRpcManager);

                //ждем, дабы убедиться, что Azores подключился к webSocket и мы не пытаемся что-то отправить
                Thread.Sleep(TimeSpan.FromSeconds(5));

                var remainsObserver = RemainsObserver.Initialize();
                remainsObserver.SendRemainsWhenPluginStarted();
                _disposables.Add(remainsObserver);
                
                _disposables.Add(PluginContext.Notifications.CashChequePrinting.Subscribe(CashChequePrintHelper.OnPrinting));
                // Reading Subscription runs DeliveryOrderHandler's static initializer, so both
                // delivery-order subscriptions start at this point.
                _disposables.Add(DeliveryOrderHandler.Subscription);

                PluginContext.Operations.AddNotificationMessage(string.Format(Language.PluginStarted, ThisAssembly.AssemblyInformationalVersion), PluginConfigSettings.PluginName);

                _log.FinishMethod();
            }
            catch (Exception e)
            {
                ExceptionHelper.Handle(e);
            }
        }

        private void AddShowInfoButton()
        {
            _disposables.Add(
                PluginContext.Operations.AddButtonToPluginsMenu(
                    Language.ShowInfoForConfig,
                    buttonData =>
                    {
                        PluginContext.Log.Info(BrarovoHelper.GetTablesInfo());
                        PluginContext.Log.Info(BrarovoHelper.GetFlexibleDiscountsInfo());
                        PluginContext.Log.Info(BrarovoHelper.GetOpenPriceProductsInfo());
                    }
                )
            );
        }

        public void Dispose()
        {
            foreach (var disposable in _disposables)
            {
                // Items are released in the order they were added, so the menu button goes first
                // and the delivery subscriptions go last.
                disposable?.Dispose();
            }

            PluginContext.Log.Info("Plugin Disposed");
        }
    }
}
