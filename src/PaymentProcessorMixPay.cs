using System;
using System.Threading;
using System.Windows.Controls;
using System.Xml.Linq;
using LormeDor.Front.CryptoMixin.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;


namespace LormeDor.Front.CryptoMixin
{
    /// <summary>
    /// MixPay flow: prints a QR pay link on the receipt printer, then polls MixPay until the
    /// payment for this order reports success or the configured timeout runs out.
    /// </summary>
    public class PaymentProcessorMixPay : MarshalByRefObject, IExternalPaymentProcessor
    {
        /// <summary>
        /// Уникальный ключ внешнего процессинга, который идентифицирует тип платежа.
        /// Определяется при создании типа платежа в front офисе.
        /// </summary>
        public string PaymentSystemKey { get; } = "MixPay Coin";

        /// <summary>
        /// Название системы внешнего процессинга. Может содержать название тип платежа и процессинговой системы
        /// </summary>
        public string PaymentSystemName { get; } = "MixPay Coin ";

        /// <summary>
        /// Дефолтный конструктор для внешнего процессинга
        /// </summary>
        public PaymentProcessorMixPay()
        {
            PluginContext.Log.Info("Initialization Payment Processor MixPay");
        }

        public static int TimeOut = Settings.Default.TimeOut;

        /// <summary>
        /// Освобождение ресурсов плагина
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Определяется возможность оплаты без взаимодействия с плагином
        /// </summary>
        /// <param name="sum">Сумма</param>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <param name="paymentTypeId">Типа платежа</param>
        /// <param name="context">Транзакционный контекст платежа</param>
        /// <returns>Результат проверки</returns>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            return true;
        }
         

        /// <summary>
        /// Сбор данных о способе оплаты
        /// </summary>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <param name="paymentTypeId">Ключ внешнего процессинга</param>
        /// <param name="cashier">Пользователь, производящий действие</param>
        /// <param name="printer">Объект для печати чеков, отчетов etc</param>
        /// <param name="viewManager">Менеджер вьюх</param>
        /// <param name="context">Транзакционный контекст платежа</param>
        public void CollectData(
            Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {

        }

        /// <summary>
        /// Метод происходит когда пользователь нажимает кнопку эмергенси
        /// Происходит отмена оплаты при неизвестном статусе оплаты
        /// </summary>
        /// <param name="sum">Сумма возврата</param>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <param name="paymentTypeId">Ключ внешнего процессинга</param>
        /// <param name="transactionId">Идентификатор транзакции</param>
        /// <param name="cashier">Пользователь, производящий действие</param>
        /// <param name="printer">Объект для печати чеков, отчетов etc</param>
        /// <param name="viewManager">Менеджер вьюх</param>
        public void EmergencyCancelPayment(
            decimal sum,
            Guid? orderId,
            Guid paymentTypeId,
            Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IReceiptPrinter printer,
            IViewManager viewManager,
            IPaymentDataContext context)
        {
        }
        /// <summary>
        /// Неинтерактивная эмергенси отмены
        /// </summary>
        /// <param name="sum">Сумма возврата</param>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <param name="paymentTypeId">Ключ внешнего процессинга</param>
        /// <param name="transactionId">Идентификатор транзакции</param>
        /// <param name="pointOfSale">Точка продаж</param>
        /// <param name="cashier">Пользователь, производящий действие</param>
        /// <param name="printer">Объект для печати чеков, отчетов etc</param>
        /// <param name="context">Транзакционный контекст платежа</param>
        public void EmergencyCancelPaymentSilently(
            decimal sum,
            Guid? orderId,
            Guid paymentTypeId,
            Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IReceiptPrinter printer,
            IPaymentDataContext context)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Вызывается после добавления платежа в заказ.
        /// </summary>
        /// <param name="order">Заказ, в который добавляется платеж.</param>
        /// <param name="paymentItem">Объект платежа</param>
        /// <param name="cashier">Пользователь, производящий действие.</param>
        /// <param name="operationService">Операция, в рамках которой происходит инициализация плагин.</param>
        /// <param name="printer">Объект для печати чеков, отчетов etc.</param>
        /// <param name="viewManager">Менеджер вьюх</param>
        /// <param name="context">Транзакционный контекст платежа</param>
        public void OnPaymentAdded(
            IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }



        /// <summary>
        /// Метод вызывается перед тем, как делается возможно review.
        /// </summary>
        /// <param name="order">Заказ, в который добавляется платеж</param>
        /// <param name="paymentItem">Объект платежа</param>
        /// <param name="cashier">Пользователь, производящий действие.</param> 
        /// <param name="operationService">Операция, в рамках которой происходит инициализация плагин</param>
        /// <param name="printer">Объект для печати чеков, отчетов etc</param>
        /// <param name="viewManager">Менеджер вьюх</param>
        /// <param name="context">Транзакционный контекст платежа</param>
        public bool OnPreliminaryPaymentEditing(
            IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// Метод невзаимодействующей оплаты  
        /// </summary>
        /// <param name="sum">Сумма оплаты</param>
        /// <param name="order">Заказ, на который принимается платеж</param>
        /// <param name="paymentItem">Объект платежа</param>
        /// <param name="transactionId">Идентификатор транзакции</param>
        /// <param name="pointOfSale">точка продаж</param>
        /// <param name="cashier"> Пользователь, производящий действие</param>
        /// <param name="context">Транзакционный контекст платежа</param>
        public void PaySilently(
            decimal sum,
            IOrder order,
            IPaymentItem paymentItem,
            Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IReceiptPrinter printer,
            IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Возврат оплаты 
        /// </summary>
        /// <param name="sum">Сумма возврата</param>
        /// <param name="orderId">Иденитификатор заказа</param>
        /// <param name="paymentTypeId">Ключ внешнего процессинга</param>
        /// <param name="transactionId">Идентификатор транзакции</param>
        /// <param name="pointOfSale">Сфера обслуживания - IPointOfSale, в которой вернули платеж</param>
        /// <param name="cashier"> Пользователь, производящий действие</param>
        /// <param name="printer">Объект для печати чеков, отчетов etc</param>
        /// <param name="viewManager">Менеджер вьюх</param>
        /// <param name="context">Транзакционный контекст платежа</param>
        public void ReturnPayment(
            decimal sum,
            Guid? orderId,
            Guid paymentTypeId,
            Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IReceiptPrinter printer,
            IViewManager viewManager,
            IPaymentDataContext context)
        {
        }

        public static ICredentials GetCredentials(IOperationService service)
        {
            return null;
        }

        /// <summary>
        /// Null gives this remoting object an infinite lease, so the front's proxy to it does not
        /// expire.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Метод, происходит не взаимодействующий возврат, если нет заказа
        /// Требуется по новому api
        /// </summary>
        /// <param name="sum">Сумма оплаты</param>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <param name="paymentTypeId">Ключ внешнего процессинга</param>
        /// <param name="pointOfSale">Идентификатор точки продаж</param>
        /// <param name="cashier">Пользователь, производящий действие.</param>
        /// <param name="printer">Объект для печати чеков, отчетов etc</param>
        /// <param name="viewManager">Менеджер вьюх</param>
        public void ReturnPaymentWithoutOrder(
            decimal sum,
            Guid? orderId,
            Guid paymentTypeId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IReceiptPrinter printer,
            IViewManager viewManager)
        {
            throw new NotSupportedException();
        }

        public void Pay(decimal sum, IOrder order, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Метод, происходит не взаимодействующий возврат, если есть заказ
        /// Требуется по новому api
        /// </summary>
        /// <param name="sum">Сумма оплаты</param>
        /// <param name="paymentTypeId">Ключ внешнего процессинга</param>
        /// <param name="pointOfSale">Точка продаж</param>
        /// <param name="cashier">Пользователь, производящий действие.</param>
        /// <param name="printer">Объект для печати чеков, отчетов etc</param>
        /// <param name="viewManager">Менеджер вьюх</param>
        public void ReturnPaymentWithoutOrder(decimal sum, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Blocks the calling thread for roughly the configured timeout. A print failure throws
        /// before polling, with its own message. Every failure inside the loop, timeout included,
        /// reaches the front as InvalidOperationException "Payment failed", with the cause as the
        /// inner exception.
        /// </summary>
        public void PaySilently(decimal sum, Guid orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer,
            IPaymentDataContext context)
        {
   

            // Used only for the order number in the remark.
            var order = PluginContext.Operations.GetOrderById(orderId);

            var payeeId = Settings.Default.MixPayPayeeId;
            var settlementAssetId = Settings.Default.MixPaySettlementAssetId;
            var quoteAssetId = Settings.Default.MixPayQuoteAssetId;
            var timeout = Settings.Default.TimeOut;


            // Seconds between polls. It is also the HTTP timeout of each poll, so one cycle can
            // take up to twice this.
            var checkPeriod = 5;

            // The order id is the trace id, so a repeated attempt for the same order queries the
            // same MixPay trace.
            var traceId = orderId.ToString();
            // decimal.ToString uses the current culture; swapping the comma gives a dot decimal
            // point, so 12,50 becomes 12.50. The default format adds no group separators.
            var quoteAmount = sum.ToString().Replace(',', '.');
            // Written pre-escaped, %20 for a space and %23 for '#', because the value goes into
            // the link as is; for order 15 the link ends in "%2315".
            var remark = string.Format("iiko%20order%20%23{0}", order.Number);

            // Every value is inserted verbatim, so the settings and the trace id must already be
            // URL-safe.
            var payLink = $"https://mixpay.me/pay?payeeId={payeeId}&settlementAssetId={settlementAssetId}&quoteAssetId={quoteAssetId}&quoteAmount={quoteAmount}&traceId={traceId}&remark={remark}";
            PluginContext.Log.Info($"Generated qr link\n{payLink}");

            // Without a printed code the customer has no way to pay, so the payment stops before
            // any polling.
            if (!PrintHelper.PrintQrCode(payLink))
            {
                throw new InvalidOperationException("QR code printing failed");
            }

            var waitingPeriod = 0;
            // Integer division: the default 60 s with 5 s polls gives 12 polls. A timeout under 5
            // gives 0. The check follows the first wait, so one poll still happens.
            var waitingIterations = timeout / checkPeriod;

            try
            {
                while (true)
                {
                    // A request that fails or exceeds its timeout throws here and ends the
                    // payment; it is not retried.
                    if (ApiClient.Client.CheckPayment(checkPeriod, traceId, payeeId))
                    {
                        PluginContext.Log.Info($"Payment successful!");
                        break;
                    }

                    // The counter check follows the wait, so the last unsuccessful poll is still
                    // followed by a full 5 s sleep before the timeout is raised. The total wait is
                    // about waitingIterations × (request time + 5 s).
                    Thread.Sleep(checkPeriod * 1000);

                    waitingPeriod++;

                    if (waitingPeriod >= waitingIterations)
                    {
                        PluginContext.Log.Info($"Payment faield!");
                        throw new TimeoutException("Payment timed out");

                    }
                    PluginContext.Log.Info($"Waiting {checkPeriod} seconds...");

                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
                throw new InvalidOperationException("Payment failed", ex);
            }
        }
        

    }

    /// <summary>
    /// Builds the receipt markup that carries the pay link as a QR code and prints it on the cheque
    /// printer.
    /// </summary>
    internal class PrintHelper
    {
        public static bool PrintQrCode(string payLink)
        {

            // Declared outside try so the catch can log whatever was built before the failure.
            var posDoc = new XElement("doc");

            try
            {
                var printer = PluginContext.Operations.TryGetReceiptChequePrinter(false);
                // A missing printer is reported to the cashier and to the log; the caller then
                // aborts the payment.
                if (printer is null)
                {
                    PluginContext.Operations.AddNotificationMessage("Cheque printing error, printer not found", "Mixin plugin");
                    PluginContext.Log.Warn("Cheque printing error, printer not found");
                    return false;
                }


                // One element is added repeatedly. LINQ to XML clones content that already has a
                // parent, so each Add yields a separate np element.
                var lf = new XElement("np");
                posDoc.Add(new XElement("line", new XAttribute("symbols", "*")));
                posDoc.Add(new XElement("center",
                        new XElement("f2", "MIX PAY"))
                );

                posDoc.Add(new XElement("line", new XAttribute("symbols", "*")));

                posDoc.Add(lf);

                posDoc.Add(new XElement("center",
                    new XElement("f0", "Scan QR code to pay with any crypto")));



                posDoc.Add(lf);

                posDoc.Add(new XElement("center",
                    new XElement("qrcode", new XAttribute("size", "medium"), new XAttribute("correction", "tiny"), payLink)));

                posDoc.Add(lf);

                posDoc.Add(new XElement("center",
                    new XElement("f0", "Powered by Mixin")));

                posDoc.Add(lf);

                PluginContext.Operations.Print(printer, posDoc);
                PluginContext.Log.Info("QR successfully printed!");

                return true;
            }
            catch (Exception ex)
            {
                // The markup is logged as JSON so the failed document can be inspected; it may be
                // only partly built.
                PluginContext.Log.Error("Error printing check for payment info: " + JsonConvert.SerializeObject(posDoc), ex);
                return false;
            }
        }

    }
}
