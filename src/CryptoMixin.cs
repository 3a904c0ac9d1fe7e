/*
 * Hosts the front plugin and its Mixin payment processor. On load the plugin registers two payment
 * systems, fetches a currency rate and caches it in Currency.json. During a payment, PaySilently
 * opens a SearchWpf window and waits on that window's static flags until an asset is chosen. It
 * then polls Mixin for a transfer with the window's trace id and accepts the transfer only if its
 * asset and amount match what the window computed. The window and the processor share state only
 * through the static fields of SearchWpf.
 */
using Resto.Front.Api;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Reactive.Disposables;
using Resto.Front.Api.Attributes;
using LormeDor.Front.UI;
using System.Windows.Markup;
using System.Threading.Tasks;
using MixinSdk.Bean;
using MixinSdk.Utils;
using System.Windows;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Framework.Common.Print.Tags.Xml;
using Resto.Front.Api.Data.Cheques;
using Newtonsoft.Json;
using LormeDor.Front.CryptoMixin.DTOs;
using System.IO;
using System.Threading;
using Resto.Front.Api.Data.Print;

namespace LormeDor.Front.CryptoMixin
{
    [PluginLicenseModuleId(21016318)]
    public class CryptoMixinPlugin : IFrontPlugin
    {
        public static SearchWpf dialog { get; set; }
        private readonly CompositeDisposable _subs = new CompositeDisposable();
        /// <summary>
        /// Each registration returns a disposable kept in _subs so that Dispose can release it. The
        /// currency fetch runs synchronously here, so an exception from it propagates out of this
        /// constructor.
        /// </summary>
        public CryptoMixinPlugin()
        {
            _subs.Add(PluginContext.Operations.RegisterPaymentSystem(new PaymentProcessor(), false));
            _subs.Add(PluginContext.Operations.RegisterPaymentSystem(new PaymentProcessorMixPay(), false));
            
            PluginContext.Operations.AddNotificationMessage("Mixin plugin launched!", "CryptoMixinPlugin");
            // GetCurrency returns null only when the response body has no lines, and CurrencyJson
            // then falls back to the file already on disk.
            string currency = GetCurrency();
            CurrencyJson(currency);
            PluginContext.Log.Info(currency);
        }
        public void Dispose()
        {
            _subs.Dispose();
        }

        /// <summary>
        /// Returns the first line of the rate service's response body, or null if the body is
        /// empty. Only that first line is cached, so the JSON must fit on one line.
        /// </summary>
        public string GetCurrency()
        {

            string response = null;

            WebResponse request = WebRequest.Create(Properties.Settings.Default.CurrencyUrl).GetResponse();
            using (Stream responseStream = request.GetResponseStream())
            {
                using (StreamReader reader = new StreamReader(responseStream))
                {
                    string buff = "";
                    while ((buff = reader.ReadLine()) != null)
                    {
                        response = buff;
                        return response;

                    }
                }
            }


            request.Close();
            return response;
        }
        /// <summary>
        /// With a rate in hand, this overwrites Currency.json because append is false. With null,
        /// it keeps the old file and deserializes it only to check that it parses. A missing or
        /// malformed file shows an error message and writes a log entry, but nothing is thrown.
        /// </summary>
        private static void CurrencyJson(string currency)
        {
            string path = System.IO.Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "Currency.json");
            if (currency != null)
            {
                using (StreamWriter sw = new StreamWriter(path, false))
                {
                    sw.WriteLine(currency);
                };
            }
            else
            {
                try
                {
                    using (StreamReader reader = new StreamReader(System.IO.Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "Currency.json")))
                    {
                        var currencyObject = JsonConvert.DeserializeObject<Currency>(reader.ReadToEnd());
                    }
                }
                catch
                {
                    PluginContext.Operations.AddErrorMessage("Error DeserializeObject Currency.json", "CryptoMixin");
                    PluginContext.Log.Error("Error DeserializeObject Currency.json");
                }
            }
        }
    }

    /// <summary>
    /// Payment system registered under the key Mixin Coin. Of its members, the PaySilently overload
    /// that takes an order id carries the whole payment flow.
    /// </summary>
    public class PaymentProcessor : MarshalByRefObject, IExternalPaymentProcessor
    {
        public static bool Closewpf = false;
        /// <summary>
        /// Poll budget in seconds for the transfer lookup. It is read from settings once, when the
        /// type is initialized.
        /// </summary>
        public static int TimeOut = Properties.Settings.Default.TimeOut;
        private readonly AutoResetEvent _qrReceived;

        public static SearchWpf dialog { get; set; }

        /// <summary>
        /// The key and the display name differ only by a trailing space in the name.
        /// </summary>
        public string PaymentSystemKey { get; } = "Mixin Coin";
        public string PaymentSystemName { get; } = "Mixin Coin ";

        public PaymentProcessor()
        {
            _qrReceived = new AutoResetEvent(false);
            PluginContext.Log.Info("Initialization Payment Processor");
        }

        public void Dispose()
        {

        }

        /// <summary>
        /// Returns true for any sum, order and context.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            return true;
        }

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {

        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {

        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            throw new NotSupportedException();
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {

        }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            throw new NotSupportedException();
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {

        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {

        }

        public static Resto.Front.Api.Data.Security.ICredentials GetCredentials(IOperationService service)
        {
            return null;
        }

        /// <summary>
        /// A null lease keeps this MarshalByRefObject alive until its domain unloads, instead of
        /// letting it be collected when the default remoting lease expires.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {

        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
            throw new NotSupportedException();
        }

        public void Pay(decimal sum, IOrder order, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            throw new NotSupportedException();
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Blocks the calling thread twice: first until the cashier picks an asset or cancels in
        /// SearchWpf, then for up to TimeOut seconds while the transfer is looked up. It returns
        /// normally only when a transfer with the window's trace id is in the chosen asset and
        /// covers the computed amount.
        /// </summary>
        public void PaySilently(decimal sum, Guid orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            ApiClient.Client restClient = new ApiClient.Client();
            // The logged count comes from this client's list. SearchWpf fetches its own list for
            // its buttons.
            List<Asset> assets = restClient.GetAssets();
            PluginContext.Log.Info(assets.Count.ToString());



            // The window is built and shown through UiDispatcher because WPF windows must be
            // created on a UI thread. GetSum stores the order total in SearchWpf.OrderSum for the
            // amount calculation.
            UiDispatcher.DispatcherCallback(() =>
            {
                dialog = new SearchWpf();
                dialog.Show();
                dialog.GetSum(orderId);

            });

            // Busy-waits on the static flags of SearchWpf, checking every 5 ms. Both buttons set
            // Closewpf. Cancelwpf, when read true inside the loop, throws
            // OperationCanceledException.
            while (dialog.CloseWpfValue() != true)
            {
                Task.Delay(5).Wait();


                if (dialog.CancelWpfValue() == true)
                {
                    throw new OperationCanceledException();
                }
            }
            // After a choice, the click handler has already written TraceId before setting
            // Closewpf, so the value is in place once the loop exits.
            string traceId = dialog.Trace();
            Transfer transfer = restClient.GetTransfer(traceId);

            
            int time_wait = 0;
            // Each poll sleeps 5 s, so TimeOut / 5 polls add up to about TimeOut seconds. With the
            // default of 60, max_time is 12 and TimeoutException is thrown after the 12th sleep,
            // about a minute in.
            int max_time = TimeOut / 5;
            while (transfer == null)
            {
                transfer = restClient.GetTransfer(traceId);
                Thread.Sleep(5000);
                time_wait += 1;
                if (time_wait == max_time)
                {
                    time_wait = 0;
                    throw new TimeoutException();
                }

            }
            // The transfer must be in the chosen asset and carry at least the computed Amount, so
            // overpayment passes. The amount string is parsed with the invariant culture, so a dot
            // decimal works under any system locale. For example, with Amount 13.5, a transfer of
            // 13.5 or 14 is accepted and 13.4 is rejected.
            if (transfer.asset_id != SearchWpf.AssetRef || decimal.Parse(transfer.amount, CultureInfo.InvariantCulture) < SearchWpf.Amount)
            {
                throw new InvalidOperationException("Transfer does not match the order");
            }
            PluginContext.Log.Info("transfer =" + transfer.memo);
            transfer = null;
        }
    }
}
