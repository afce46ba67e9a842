// Stand-in for the Brarovo Front host API: plug-in entry points, log and the host services.
using System;
using Brarovo.Front.Api.Data.Cheques;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.InMemory;

namespace Brarovo.Front.Api
{
    /// <summary>A plug-in the terminal constructs and disposes.</summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    /// <summary>What the terminal gives its plug-ins.</summary>
    public static class PluginContext
    {
        public static ILog Log { get; private set; }
        public static IOperationService Operations { get; private set; }
        public static INotificationService Notifications { get; private set; }
        public static IPluginIntegrationService Integration { get; private set; }

        /// <summary>
        /// Makes the in-memory terminal the plug-ins' terminal. Plug-in classes keep these values in
        /// static fields, so install once per process and reload the terminal's data in place.
        /// </summary>
        public static void Install(InMemoryTerminal terminal)
        {
            if (terminal == null) throw new ArgumentNullException(nameof(terminal));
            Log = terminal.Log;
            Operations = terminal;
            Notifications = terminal;
            Integration = terminal;
        }
    }

    public interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged { get; }

        /// <summary>Raised with the whole stop list after it changes.</summary>
        IObservable<System.Collections.Generic.IReadOnlyDictionary<Data.Assortment.ProductAndSize, decimal>> StopListProductsRemainingAmountsChanged { get; }

        ICashChequePrinting CashChequePrinting { get; }
    }

    /// <summary>Handlers asked for extra cheque content when an order's cash cheque is printed.</summary>
    public interface ICashChequePrinting
    {
        /// <summary>The handler gets the order id; disposing the result removes it.</summary>
        IDisposable Subscribe(Func<Guid, CashCheque> handler);
    }

    public interface IPluginIntegrationService
    {
        string GetConfigsDirectoryPath();
    }
}
