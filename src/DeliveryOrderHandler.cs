using System;
using System.Globalization;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Brarovo.Front.Api.PrideNix.Services.Helpers;
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.Extensions;

namespace Brarovo.Front.Api.PrideNix
{
    /// <summary>
    /// Two handlers on newly created delivery orders. One replaces the configured placeholder
    /// street with a street parsed from the address's additional info. The other applies the
    /// external platform discount.
    /// </summary>
    public class DeliveryOrderHandler
    {
        private const string EmptyStreet = "Empty Street";
        
        private static readonly string[] ReplaceChars = 
        {
            "\\", "|", "/", "*", "+", "]", "[", "{", "}", "*", "!", "@", "#", "№", "$", ";", "%", "^", ":", "&", "?",
            "~", "`", "<", ">", "\""
        };

        private const string DiscountExternalData = "discount_sum";

        /// <summary>
        /// Both subscriptions start when this class is first used, which happens when PrideNix adds
        /// Subscription. Disposing it stops both.
        /// </summary>
        internal static CompositeDisposable Subscription { get; } = new CompositeDisposable
        {
            PluginContext.Notifications.DeliveryOrderChanged
                .Where(x => x.Entity.OrderType?.OrderServiceType != null && x.EventType == EntityEventType.Created && x.Entity.OrderType.OrderServiceType == 
                            OrderServiceTypes.DeliveryByCourier && (x.Entity.Address?.Street != null && x.Entity.Address.Street.Name == PluginConfigSettings.DefaultBrarovoStreet))
                .Select(x => x.Entity)
                .Subscribe(CreateStreet),
            
            //Обработчик наложения скидки при создании заказа доставки
            PluginContext.Notifications.DeliveryOrderChanged
                .Where(e => e.EventType == EntityEventType.Created)
                .Select(e => e.Entity)
                .Subscribe(DeliveryOrderDiscountHandler)
        };
        
        /// <summary>
        /// Скидка, что будет применяться к заказам доставки с внешних площадок
        /// </summary>
        private static IDiscountType DiscountForExternalDeliveryOrder =>
            PluginContext.Operations.TryGetDiscountTypeById(PluginConfigSettings.DiscountIdForExternalDeliveryOrder);
        
        /// <summary>
        /// Обработчик наложения скидки на внешний заказ доставки
        /// </summary>
        private static void DeliveryOrderDiscountHandler(IDeliveryOrder deliveryOrder)
        {
            try
            {
                var discountSum = deliveryOrder.TryGetOrderExternalDataByKey(DiscountExternalData);
                if (discountSum == null)
                {
                    PluginContext.Log.Warn($"External data with key {nameof(DiscountExternalData)}, for order number : {deliveryOrder.Number}, id {deliveryOrder.Id} is empty!");
                    return;
                }

                // Invariant culture with NumberStyles.Any treats a comma as a thousands separator,
                // so "1,250" gives 1250 and "12.50" gives 12.50.
                if (!decimal.TryParse(discountSum, NumberStyles.Any, CultureInfo.InvariantCulture, out var result))
                {
                    PluginContext.Log.Error("Can't parse discount sum, current value is " + discountSum);
                    return;
                }

                // Repeats without limit or delay while the order is modified or locked elsewhere.
                // Any other exception leaves the loop and is logged by the outer catch.
                bool retry;
                do
                {
                    try
                    {
                        retry = false;
                        //Перезапрашиваем заказ, так как он может измениться
                        deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryOrder.Id);
                        PluginContext.Operations.AddFlexibleSumDiscount(
                            result,
                            DiscountForExternalDeliveryOrder,
                            deliveryOrder,
                            BrarovoHelper.GetCredentials()
                        );

                        PluginContext.Log.Info($"Discount {DiscountForExternalDeliveryOrder.Name} for the amount: {result} was applied to delivery order #{deliveryOrder.Number}");
                    }
                    //Если возникла такая ошибка, то пробуем еще раз, дабы была наложена скидка
                    catch (Exception e) when (e is EntityModifiedException || e is EntityAlreadyInUseException)
                    {
                        retry = true;
                    }
                } while (retry);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got exception in DeliveryOrderDiscountHandler",e);
            }
        }
        
        private static void CreateStreet(IDeliveryOrder order)
        {
            try
            {
                // Reloaded because the entity in the notification may already be out of date.
                order = PluginContext.Operations.GetDeliveryOrderById(order.Id);
                
                //На случай, если город уже был ранее создан
                if (order.Address.Street.Name != PluginConfigSettings.DefaultBrarovoStreet)
                {
                    return;
                }
                
                PluginContext.Log.Info($"Try create street for delivery order #{order.Number}");

                var address = order.Address;
                // With nothing to parse, the order keeps the placeholder street.
                if (string.IsNullOrWhiteSpace(address.AdditionalInfo))
                {
                    PluginContext.Log.Info($"Delivery order #{order.Number} additional info IsNullOrWhiteSpace: {address.AdditionalInfo}");
                    return;
                }
                
                //Находим в поле Address Line 2 адрес и название города
                string house = address.House;
                string substringAddress = address.AdditionalInfo;
                if (address.AdditionalInfo.Contains("\n"))
                {
                    // Добавлено условие поиска по последней строке в поле Address Line2, потому как там могут быть указаны расширенные замечания по адресу, но адрес всегда будет в последней строке
                    substringAddress = address.AdditionalInfo.Split('\n').Last();
                }
                
                PluginContext.Log.Info($"Order #{order.Number} address from additional info: {substringAddress}");

                // The city part is everything before the last occurrence of the house number, which
                // ends the address. For "Springfield 5th Avenue 5" with House "5" it is
                // "Springfield 5th Avenue ". If the house is not found, Substring throws and the
                // address stays unchanged.
                string substringCityName = substringAddress.Substring(0, substringAddress.LastIndexOf(house));

                // The first city whose name occurs anywhere in the prefix. When several names
                // overlap, the order GetCities returns decides.
                var city = PluginContext.Operations.GetCities().FirstOrDefault(x => substringCityName.Contains(x.Name));

                // Gets the prefix before the house number and may replace city with the current
                // street's city.
                var streetName = GetStreetName(address, substringCityName, ref city);

                var street = GetStreet(city, streetName);

                // Copies the current address except the street. The parsed line is cut from
                // AdditionalInfo so it is not stored twice. Region is set only when present.
                var addressDto = new AddressDto
                {
                    AdditionalInfo =
                    //Если имя улицы = EmptyStreet, то additionalInfo берем из исходных данных
                        streetName == EmptyStreet
                            ? address.AdditionalInfo
                            //Иначе его приходится модифицировать
                            : address.AdditionalInfo.Replace(substringAddress, ""),
                    Building = address.Building,
                    Doorphone = address.Doorphone,
                    StreetId = street.Id,
                    Entrance = address.Entrance,
                    ExternalCartographyId = address.ExternalCartographyId,
                    Flat = address.Flat,
                    Floor = address.Floor,
                    House = address.House,
                    Index = address.Index
                };

                if (address.Region != null)
                {
                    addressDto.RegionId = address.Region.Id;
                }

                ChangeDeliveryAddress(order.Id, addressDto);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got exception in CreateStreet",e);
            }
        }

        /// <summary>
        /// Reuses a street of that name already in the city, so repeated orders do not create
        /// duplicates.
        /// </summary>
        private static IStreet GetStreet(ICity city, string streetName)
        {
            //Проверяем наличие создания улицы, чтобы избежать дубликатов при создании
            //Хоть и отдельно достат улицу я не могу, потому что nuget подключен где то на не самой обновленной версии
            var street = PluginContext.Operations.SearchStreets(streetName).FirstOrDefault(s=>s.City.Id == city.Id);

            if (street == null)
            {
                PluginContext.Log.Info($"Create street \"{streetName}\" for city \"{city.Name}\"");

                street = PluginContext.Operations.CreateStreet(Guid.NewGuid(), streetName, city, BrarovoHelper.GetCredentials());
            }
            else
            {
                PluginContext.Log.Info($"Using a previously created street \"{streetName}\" for city \"{street.City.Name}\"");
            }

            return street;
        }

        /// <summary>
        /// Reloads the order on every attempt and retries without limit while it is modified or
        /// locked elsewhere.
        /// </summary>
        private static void ChangeDeliveryAddress(Guid orderId, AddressDto newAddress)
        {
            bool retry;
            do
            {
                try
                {
                    retry = false;
                    var deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(orderId);
                    PluginContext.Operations.ChangeDeliveryAddress(newAddress, deliveryOrder, BrarovoHelper.GetCredentials());
                    PluginContext.Log.Info($"Delivery address for order #{deliveryOrder.Number} has been successfully changed.");
                }
                //Если возникла такая ошибка, то пробуем еще раз, дабы улицу из доставки нельзя было бы удалить
                catch (Exception e) when (e is EntityModifiedException || e is EntityAlreadyInUseException)
                {
                    retry = true;
                }
            } while (retry);
        }

        /// <summary>
        /// Парсим имя улицы из address Line 2, либо перезаписываем название города, если он указан в начале
        /// </summary>
        private static string GetStreetName(IAddress orderAddress, string substringAddress, ref ICity city)
        {
            string streetName;
            //Если города нет в addressLine2, то парсим название города. Город может быть первым словом.
            if (city == null)
            {
                city = orderAddress.Street.City;
                // With no known city, the first word is treated as the city and removed, and only
                // it. For "Oldtown Main St " this gives "Main St", and the city stays as the
                // order's current one.
                streetName = (substringAddress.Trim().Split(new[] { ' ' }, 2).ElementAtOrDefault(1) ?? "")
                    .Trim();
            }
            //Иначе просто убираем его
            else
            {
                // Only the city's first occurrence is removed. For "Springfield Springfield Road "
                // with city "Springfield" this gives "Springfield Road".
                streetName = substringAddress.Remove(substringAddress.IndexOf(city.Name, StringComparison.Ordinal), city.Name.Length).Trim();
            }

            //Убираем плохие символы
            foreach (var replaceChar in ReplaceChars)
            {
                streetName = streetName.Replace(replaceChar, "");
            }

            //Это условие на исключение ошибки названия улицы в дальнейшем нашего not_found на iiko
            if (string.IsNullOrWhiteSpace(streetName))
            {
                // With this name, CreateStreet keeps AdditionalInfo unchanged.
                streetName = EmptyStreet;
            }

            return streetName;
        }
    }
}
