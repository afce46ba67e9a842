/*
 * Answers the RPC calls that the socket service dispatches: active tables grouped by hall section,
 * waiters, the plugin's current log, the open orders of a table, and paying an order. Payments run
 * in the background. PayOrder replies at once, while a detached task records the order in
 * CurrentlyPayingOrderCache under the request's idempotency key, pays it in full or in part, and
 * then removes the entry. GetTableOrders reads the same cache, so while a table's order is being
 * paid only that order is returned. A failed payment is marked in OrderWithPaidErrorCache, and the
 * next request that finds no running payment for the order clears the mark.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Brarovo.Front.Api.PrideNix.Enums;
using Brarovo.Front.Api.PrideNix.Extension;
using Brarovo.Front.Api.PrideNix.Resources;
using Brarovo.Front.Api.PrideNix.Rpc.Models;
using Brarovo.Front.Api.PrideNix.Services;
using Brarovo.Front.Api.PrideNix.Services.Caches;
using Brarovo.Front.Api.PrideNix.Services.Helpers;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.Extensions;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Brd;

namespace Brarovo.Front.Api.PrideNix.Rpc
{
    public class RpcMethods
    {
        readonly ILog _log = PluginContext.Log;
        /// <summary>
        /// This reply goes out before the payment runs, so it means the request was accepted, not
        /// that the order was paid.
        /// </summary>
        private const string DefaultResponse = "success";
        /// <summary>
        /// The number of milliseconds CheckStreetInOrderAsync waits after creating a street before
        /// it reads the street back by id.
        /// </summary>
        private const int StreetCreationDelay = 1500;
        /// <summary>
        /// Flattens the active tables of every restaurant section into one list, pairing each table
        /// with its section id and name. Inactive tables are skipped, and the idempotency key is
        /// not read.
        /// </summary>
        public IReadOnlyList<TableInHall> GetHalls(string idempotencyKey)
        {
            try
            {
                List<TableInHall> tablesInHall = new List<TableInHall>();
                
                foreach (var section in PluginContext.Operations.GetRestaurantSections())
                {
                    // A table whose name is null or empty is shown by its number, so an unnamed
                    // table number 5 is named "5".
                    tablesInHall.AddRange(section.Tables.Where(i => i.IsActive).Select(t => new TableInHall(t.Id, string.IsNullOrEmpty(t.Name) ? t.Number.ToString() : t.Name, section.Id, section.Name)));
                }
                
                return tablesInHall;
            }
            catch (Exception exception)
            {
                // Any failure is handled and then rethrown with the original message wrapped in a
                // localized text. HandleMessageAsync in RpcService turns it into an "error" reply.
                ExceptionHelper.Handle(exception);
                throw new Exception(string.Format(Language.EGET_HALLS, exception.Message));
            }
        }
        
        public IReadOnlyList<Employees> GetUsers(string idempotencyKey)
        {
            try
            {
                // Only users of type Waiter are returned, each as an id and name pair.
                return PluginContext.Operations
                    .GetUsers()
                    .Where(u=>u.Type == UserType.Waiter)
                    .Select(e=> new Employees(e.Id, e.Name)).ToList();
            }
            catch (Exception exception)
            {
                ExceptionHelper.Handle(exception);
                throw new Exception(string.Format(Language.EGET_USERS, exception.Message));
            }
        }

        /// <summary>
        /// Возвращает логи за текущий день
        /// </summary>
        public string GetLogs()
        {
            _log.StartMethod();
            // On any failure the exception message is returned in place of the log text, so the
            // caller gets a string either way.
            var logs = string.Empty;

            try
            {
                string path = GetLogsPath();
                // FileShare.ReadWrite lets the file open even while another handle has it open for
                // writing.
                using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader reader = new StreamReader(fileStream))
                {
                    logs = reader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                _log.DebugError(e);
                logs = e.Message;
            }

            _log.FinishMethod();
            return logs;
        }

        /// <summary>
        /// Возвращает путь к логам за текущий день
        /// </summary>
        private string GetLogsPath()
        {
            var configsDirectoryPath = PluginContext.Integration.GetConfigsDirectoryPath();
            var pluginName = Path.GetFileName(configsDirectoryPath);
            _log.DebugInfo("configsDirectoryPath is", configsDirectoryPath);
            // The log file sits in a Logs folder two levels above the configs directory and is
            // named after that directory's last segment. For example, a configs directory of
            // C:\Ops\Plugins\MyPlugin gives C:\Ops\Logs\plugin-MyPlugin.log.
            var operationsPluginsDirectoryPath = Path.GetFullPath(Path.Combine(configsDirectoryPath, @"..\..\"));
            var logFileName = "plugin-" + pluginName;
            _log.DebugInfo("namePlugin is", logFileName);
            var logsPath = Path.Combine(operationsPluginsDirectoryPath, "Logs", logFileName + ".log");
            _log.DebugInfo("logsPatch is", logsPath);
            return logsPath;
        }

        /// <summary>
        /// Получает неоплаченные заказы по ID стола
        /// </summary>
        public async Task<List<Models.Order>> GetTableOrders(Guid? tableId, string idempotencyKey)
        {
            // The services are built for each call. rpcOrderService turns raw orders into the RPC
            // response model.
            var orderService = new OrderService(new PluginLogger());
            var rpcOrderService = new RpcOrderService(orderService);
            var ordersToSend = new List<Models.Order>();

            try
            {
                // The lookups run on a worker thread. A validation exception thrown inside is
                // caught below and wrapped like any other failure.
                await Task.Run(() =>
                {
                    // Orders attached to reserves that have not started belong to the wait list,
                    // so they are excluded from the table's open orders.
                    var waitListOrders = PluginContext.Operations.GetReserves().Where(x => x.Status != ReserveStatus.Started).Select(x => x.Order);

                    // The Status < Closed test depends on the order of the OrderStatus values. It
                    // keeps every order whose status comes before Closed.
                    var notClosedOrders = PluginContext.Operations.GetOrders(false)
                                                       .Where(order => order.Status < OrderStatus.Closed)
                                                       .Except(waitListOrders);

                    // A null table id or an id of a table that does not exist fails the whole
                    // request with a localized message.
                    if (tableId == null)
                        throw new Exception(Language.ETableIdIsNull);

                    if(!BrarovoHelper.CheckTableExists(tableId.Value))
                        throw new Exception(string.Format(Language.ETableNotExist, tableId));


                    var ordersOnTable = notClosedOrders.Where(order => order.Tables.Any(table => table.Id == tableId));

                    // While a payment is running on this table, only the paying order is returned.
                    // Otherwise all open orders on the table are returned.
                    var payingOrderId = CurrentlyPayingOrderCache.GetOrderIdByTableId(tableId.Value);

                    if (payingOrderId == null)
                    {
                        ordersToSend = ordersOnTable.Select(rawOrder => rpcOrderService.GetOrderForRpcResponse(rawOrder)).ToList();
                    }
                    else
                    {
                        var orderToResponse = ordersOnTable.FirstOrDefault(x => x.Id == payingOrderId.Value);

                        // A paying order that is no longer open on the table leaves the list empty.
                        if (orderToResponse != null)
                        {
                            var payingOrder = rpcOrderService.GetOrderForRpcResponse(orderToResponse);

                            ordersToSend = new List<Models.Order>(1) { payingOrder };
                        }
                    }
                });
            }
            catch (Exception e)
            {
                ExceptionHelper.Handle(e);
                throw new Exception(string.Format(Language.EGET_TABLE_ORDERS, e.Message));
            }
            return ordersToSend;

        }

        /// <summary>
        /// Оплата заказа
        /// </summary>
        public Task<string> PayOrder(Guid orderId, PaymentInfo paymentInfo, PayDetails details, string idempotencyKey)
        {
            // The payment task is started but not awaited. The reply goes out at once, and the
            // outcome of the payment is only logged or cached, never returned to this caller.
            ProcessPayRequestInSeparateThread(orderId, paymentInfo,details,idempotencyKey);
            return Task.FromResult(DefaultResponse);
        }

        /// <summary>
        /// Runs its steps in this order: reject a duplicate of a running request, wait for any
        /// earlier request on the same order, validate, mark the order as paying, pay, and finally
        /// remove the mark.
        /// </summary>
        private async Task ProcessPayRequestInSeparateThread(Guid orderId, PaymentInfo paymentInfo, PayDetails details, string idempotencyKey)
        {
            _log.StartMethod();
            try
            {
                var logger = new PluginLogger();
                var orderService = new OrderService(logger);

                // The order is fetched before the checks so that its number can be logged. A
                // partial payment fetches it again after the wait.
                var order = PluginContext.Operations.GetOrderById(orderId);

                // A failed payment stays recorded for the requests that waited on it; a request
                // that finds no payment of the order running starts afresh.
                if (!CurrentlyPayingOrderCache.Exists(orderId))
                    OrderWithPaidErrorCache.Remove(orderId);

                if(CurrentlyPayingOrderCache.Exists(orderId, idempotencyKey))
                {
                    _log.DebugError("CurrentlyPayingOrderCache.Exists");
                    logger.LogError(string.Format(Language.ERepeatedPayOrderRequest, orderId, order.Number));
                    // Returning here skips the removal at the end, so the cache entry of the
                    // request that is already running stays in place.
                    return;
                }

                // Waits until a payment of this order started by an earlier request has finished.
                await PayRequestHelper.WaitIfOrderProcessingByPreviousRequest(order, logger);

                // Throws on invalid payment data. The catch then marks the order in
                // OrderWithPaidErrorCache.
                OrderValidation.ThrowIfNotValidToProcess(order.Id, paymentInfo, details);

                await Task.Run(() =>
                {
                    var tableIds = order.Tables.Select(x=>x.Id).ToList();
                    // Registering the order's table ids is what makes GetTableOrders return only
                    // this order for those tables until the entry is removed.
                    CurrentlyPayingOrderCache.Add(orderId, tableIds, idempotencyKey);

                    if (PayRequestHelper.IsPartiallyPaidRequest(details))
                    {
                        logger.LogInfo(
                            $"Paying order id '{order.Id}' number '{order.Number}' partially...", "", true);

                        // The order is reloaded to get its state after the wait. GetOrderToPay
                        // then builds the part that details describes, and that part is paid as a
                        // whole.
                        order = PluginContext.Operations.GetOrderById(orderId);
                        var orderToPay = orderService.GetOrderToPay(order, details);

                        orderService.PayWholeOrder(orderToPay, paymentInfo);

                        logger.LogInfo(
                            $"Order id '{order.Id}' number '{order.Number}' paid partially.", "", true);
                    }
                    else
                    {
                        logger.LogInfo(
                            $"Paying order id '{order.Id}' number '{order.Number}' fully...", "", true);

                        orderService.PayWholeOrder(order, paymentInfo);

                        logger.LogInfo(
                            $"Order id '{order.Id}' number '{order.Number}' paid fully.", "", true);
                    }
                });
            }
            catch (Exception e)
            {
                // The failure mark stays until a later request finds no running payment of this
                // order.
                OrderWithPaidErrorCache.Add(orderId);
                ExceptionHelper.Handle(e);
            }

            // This line runs after both success and failure, because the catch does not rethrow.
            CurrentlyPayingOrderCache.Remove(orderId, idempotencyKey);

            _log.FinishMethod();
        }

        /// <summary>
        /// Метод Асинхронного создания улицы для доставки заказа
        /// </summary>
        private async Task<string> CheckStreetInOrderAsync(Guid deliveryOrderId, Guid cityId, string street)
        {
            // The result is one of five texts: street created, street already exists, city not
            // found, incorrect parameters when street is null, or an error text that wraps the
            // exception.
            string result;
            
            try
            {
                result = Language.StreetSuccessCreated;
                if (street != null)
                {
                    await Task.Run(() =>
                        {
                            var session = PluginContext.Operations.CreateEditSession();
                            var deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryOrderId);
                            var city = PluginContext.Operations.GetCityById(cityId);
                            
                            if (city != null)
                            {
                                // A new street is created only when the order still carries the
                                // configured default street. An order with any other street name
                                // keeps it.
                                if (deliveryOrder.Address.Street.Name == PluginConfigSettings.DefaultBrarovoStreet)
                                {
                                    var streetId = Guid.NewGuid();
                                    
                                    PluginContext.Operations.CreateStreet(streetId, street, city, BrarovoHelper.GetCredentials());
                                    // After the fixed wait the new street is read back by id, and
                                    // the delivery order is fetched again before its address is
                                    // changed.
                                    Task.Delay(StreetCreationDelay).Wait();
                                    var addressDto = new AddressDto { StreetId = PluginContext.Operations.GetStreetById(streetId).Id };
                                    session.ChangeDeliveryAddress(addressDto, PluginContext.Operations.GetDeliveryOrderById(deliveryOrderId));
                                    PluginContext.Operations.SubmitChanges(session, BrarovoHelper.GetCredentials());
                                }
                                else
                                {
                                    result = Language.StreetAlreadyExists;
                                }
                            }
                            else
                            {
                                result = Language.CityNotFound;
                            }
                        }
                    );
                    
                    return result;
                }
                
                result = string.Format(Language.EIncorrectStreetParams, deliveryOrderId, cityId, street);
            }
            catch (Exception e)
            {
                ExceptionHelper.Handle(e);
                result = string.Format(Language.EErrorInMethod, nameof(CheckStreetInOrderAsync), e);
            }
            
            return result;
        }
        /// <summary>
        /// Fills the localized check-street success text with the street, city id, order id and
        /// result, in that order.
        /// </summary>
        private static string SuccessMessage(string street, Guid cityId, Guid deliveryOrderId, string result)
        {
            return string.Format(Language.CheckStreetSuccess, street, cityId, deliveryOrderId, result);
        }
    }
}
