namespace Brarovo.Front.Api.PrideNix.Resources {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Для добавления или удаления члена измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Language {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Language() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Brarovo.Front.Api.PrideNix.Resources.Language", typeof(Language).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пользователь успешно проверен на сервере.
        /// </summary>
        internal static string CheckStreetSuccess {
            get {
                return ResourceManager.GetString("CheckStreetSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Город не найден.
        /// </summary>
        internal static string CityNotFound {
            get {
                return ResourceManager.GetString("CityNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неудачная отмена счета! Код ошибки : {0}.
        /// </summary>
        internal static string ECancelBillFailedMessage {
            get {
                return ResourceManager.GetString("ECancelBillFailedMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Проверьте соединение для запросов!.
        /// </summary>
        internal static string ECheckConnectionSettings {
            get {
                return ResourceManager.GetString("ECheckConnectionSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Необходимо перезагрузить конфигурацию плагина !.
        /// </summary>
        internal static string EConfigReboot {
            get {
                return ResourceManager.GetString("EConfigReboot", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при выполнении метода {0} : {1}.
        /// </summary>
        internal static string EErrorInMethod {
            get {
                return ResourceManager.GetString("EErrorInMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на EGET_HALLS.
        /// </summary>
        internal static string EGET_HALLS {
            get {
                return ResourceManager.GetString("EGET_HALLS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на EGET_TABLE_ORDERS.
        /// </summary>
        internal static string EGET_TABLE_ORDERS {
            get {
                return ResourceManager.GetString("EGET_TABLE_ORDERS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на EGET_USERS.
        /// </summary>
        internal static string EGET_USERS {
            get {
                return ResourceManager.GetString("EGET_USERS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неверно заполнены поля , город или улица.
        /// </summary>
        internal static string EIncorrectStreetParams {
            get {
                return ResourceManager.GetString("EIncorrectStreetParams", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не открыт ни один {0} . Невозможно начать работу с заказами в системе.
        /// </summary>
        internal static string ENoPersonalShiftsOpen {
            get {
                return ResourceManager.GetString("ENoPersonalShiftsOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заказу {0} требуется частичная оплата.
        /// </summary>
        internal static string EOrderRequiredPartialPay {
            get {
                return ResourceManager.GetString("EOrderRequiredPartialPay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Статус заказа {0} не совпадает {1}.
        /// </summary>
        internal static string EOrderStatus {
            get {
                return ResourceManager.GetString("EOrderStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сумма заказа {0} не совпадает.
        /// </summary>
        internal static string EOrderSum {
            get {
                return ResourceManager.GetString("EOrderSum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Попытка провести операцию частичной оплаты дважды не допустима.
        /// </summary>
        internal static string EPartialPaymentRepeating {
            get {
                return ResourceManager.GetString("EPartialPaymentRepeating", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Параллельно выполняется еще один запрос оплаты.
        /// </summary>
        internal static string EPaymentConcurrent {
            get {
                return ResourceManager.GetString("EPaymentConcurrent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Предыдущий запрос completePayment завершился ошибкой.
        /// </summary>
        internal static string EPaymentPrevException {
            get {
                return ResourceManager.GetString("EPaymentPrevException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неудачная попытка платежа по счету на посадочной странице! Код ошибки : {0}.
        /// </summary>
        internal static string EPayOrderFailedMessage {
            get {
                return ResourceManager.GetString("EPayOrderFailedMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Место приготовления не назначено для продуктов.
        /// </summary>
        internal static string EProductCookingPlaces {
            get {
                return ResourceManager.GetString("EProductCookingPlaces", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка определения места приготовления.
        /// </summary>
        internal static string EProductCookingPlacesException {
            get {
                return ResourceManager.GetString("EProductCookingPlacesException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Найден уже обработанный запрос оплаты.
        /// </summary>
        internal static string ERepeatedPayOrderRequest {
            get {
                return ResourceManager.GetString("ERepeatedPayOrderRequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неудачная попытка подтверждения изменений! Код ошибки : {0}.
        /// </summary>
        internal static string ESubmitChangesFailedMessage {
            get {
                return ResourceManager.GetString("ESubmitChangesFailedMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ID стола при закрытии заказа не указан!.
        /// </summary>
        internal static string ETableIdIsNull {
            get {
                return ResourceManager.GetString("ETableIdIsNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет столика с ID : {0} в ресторане.
        /// </summary>
        internal static string ETableNotExist {
            get {
                return ResourceManager.GetString("ETableNotExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно найти тип оплаты для начислений чаевых.
        /// </summary>
        internal static string ETipsPaymentType {
            get {
                return ResourceManager.GetString("ETipsPaymentType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при попытке определить блюдо или надбавку.
        /// </summary>
        internal static string ETipsSurchargeOrDish {
            get {
                return ResourceManager.GetString("ETipsSurchargeOrDish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Определение блюда или надбавки равна null.
        /// </summary>
        internal static string ETipsSurchargeOrDishIsNull {
            get {
                return ResourceManager.GetString("ETipsSurchargeOrDishIsNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неудачная попытка авторизации в системе! Код ошибки : {0}.
        /// </summary>
        internal static string EUnableToAuthorize {
            get {
                return ResourceManager.GetString("EUnableToAuthorize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неудачная попытка выхода из системы! Код ошибки : {0}.
        /// </summary>
        internal static string EUnableToLogout {
            get {
                return ResourceManager.GetString("EUnableToLogout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неудачная попытка списания позиции! Код ошибки : {0}.
        /// </summary>
        internal static string EUnableWriteOff {
            get {
                return ResourceManager.GetString("EUnableWriteOff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно определить тип позиции.
        /// </summary>
        internal static string EUndefinedProductType {
            get {
                return ResourceManager.GetString("EUndefinedProductType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Плагин post-оплаты успешно запущен! Версия : {0}.
        /// </summary>
        internal static string PluginStarted {
            get {
                return ResourceManager.GetString("PluginStarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно удалить элемент {0}. Необходимо списание.
        /// </summary>
        internal static string RemoveItemWithoutWriteOff {
            get {
                return ResourceManager.GetString("RemoveItemWithoutWriteOff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Плагину для работы необходимы параметры следующего вида!
        ///Хост!
        ///&quot;/StreetSettings c : (название Гос.страны) &amp; l : (название улицы) &amp; h : (номера дома, через точку с запятой)&quot;!.
        /// </summary>
        internal static string ShowInfoForConfig {
            get {
                return ResourceManager.GetString("ShowInfoForConfig", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Улица {0} в городе {1} существует, но такого номера дома {2} нет.
        /// </summary>
        internal static string StreetAlreadyExists {
            get {
                return ResourceManager.GetString("StreetAlreadyExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Гостевой аккаунт успешно создан.
        /// </summary>
        internal static string StreetSuccessCreated {
            get {
                return ResourceManager.GetString("StreetSuccessCreated", resourceCulture);
            }
        }
    }
}
