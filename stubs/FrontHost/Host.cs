// Stand-in for iikoFront, the Windows point-of-sale program that loads the plug-in. It does iikoFront's
// part and no more: it gives PluginContext its services (operations, log, a data folder), creates the
// plug-in, pays an order of the sum given with the payment system whose key is given, prints receipts,
// notifications and the outcome on the console, and disposes the plug-in. iikoFront's licence check is
// iiko's own and is not rebuilt here: this host grants nothing; its runs begin where the licensed plug-in
// is created.
// Start: mono FrontHost.exe [payment system key] [sum]
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Xml.Linq;
using LormeDor.Front.CryptoMixin;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Print;

namespace FrontHost
{
    public class Host : IOperationService, ILog, IIntegrationService
    {
        public readonly Dictionary<string, IExternalPaymentProcessor> PaymentSystems = new Dictionary<string, IExternalPaymentProcessor>();
        public readonly Dictionary<Guid, Order> Orders = new Dictionary<Guid, Order>();
        public bool HasReceiptPrinter = true;
        private readonly ICashRegisterInfo[] cashRegisters = { new CashRegister() };
        private readonly TextWriter output;
        private readonly string dataFolder;

        public Host(TextWriter output, string dataFolder)
        {
            this.output = output;
            this.dataFolder = Directory.CreateDirectory(dataFolder).FullName;
            PluginContext.Operations = this;
            PluginContext.Log = this;
            PluginContext.Integration = this;
        }

        public static void Main(string[] args)
        {
            Host host = new Host(Console.Out, ConfigurationManager.AppSettings["DataStorageDirectory"]);
            using (host.StartPlugin())
            {
                if (args.Length < 2)
                {
                    Console.WriteLine("Payment systems: " + string.Join(", ", host.PaymentSystems.Keys));
                }
                else if (host.Pay(args[0], decimal.Parse(args[1], CultureInfo.InvariantCulture)) != null)
                {
                    Environment.ExitCode = 1;
                }
            }
        }

        public IFrontPlugin StartPlugin()
        {
            return new CryptoMixinPlugin();
        }

        // Pays a new order as iikoFront does for a payment type of an external processor; returns what ended it, if it failed.
        public Exception Pay(string paymentSystemKey, decimal sum)
        {
            Order order = new Order { Id = Guid.NewGuid(), Number = Orders.Count + 1, ResultSum = sum };
            Orders.Add(order.Id, order);
            Guid paymentTypeId = Guid.NewGuid();
            try
            {
                IExternalPaymentProcessor processor = PaymentSystems[paymentSystemKey];
                if (!processor.CanPaySilently(sum, order.Id, paymentTypeId, null))
                {
                    throw new NotSupportedException("This host makes silent payments only");
                }
                processor.PaySilently(sum, order.Id, paymentTypeId, Guid.NewGuid(), null, null, new ReceiptPrinter(), null);
                output.WriteLine($"Order #{order.Number}: {sum} paid with {paymentSystemKey}");
                return null;
            }
            catch (Exception ex)
            {
                output.WriteLine($"Order #{order.Number}: payment with {paymentSystemKey} failed: {ex.GetType().Name}: {ex.Message}"
                    + (ex.InnerException == null ? "" : $" ({ex.InnerException.GetType().Name}: {ex.InnerException.Message})"));
                return ex;
            }
        }

        public IDisposable RegisterPaymentSystem(IExternalPaymentProcessor paymentProcessor, bool canProcessPaymentReturnWithoutOrder)
        {
            string key = paymentProcessor.PaymentSystemKey;
            PaymentSystems.Add(key, paymentProcessor);
            output.WriteLine("Payment system registered: " + key);
            return Disposable.Create(() =>
            {
                PaymentSystems.Remove(key);
                output.WriteLine("Payment system unregistered: " + key);
            });
        }

        public void AddNotificationMessage(string message, string source)
        {
            output.WriteLine($"Notification from {source}: {message}");
        }

        public void AddErrorMessage(string message, string source)
        {
            output.WriteLine($"Error from {source}: {message}");
        }

        public IOrder GetOrderById(Guid orderId)
        {
            return Orders[orderId];
        }

        public IReceiptPrinter TryGetReceiptChequePrinter(bool fiscal)
        {
            return HasReceiptPrinter ? new ReceiptPrinter() : null;
        }

        /// <summary>
        /// The printer argument is ignored and everything goes to the console, whereas iikoFront
        /// prints on the printer it is given.
        /// </summary>
        public void Print(IReceiptPrinter printer, XElement document)
        {
            PrintDocument("Receipt printer", document);
        }

        public IReadOnlyList<ICashRegisterInfo> GetCashRegisterInfos()
        {
            return cashRegisters;
        }

        public void PrintReceiptCheque(Guid cashRegisterId, XElement document)
        {
            PrintDocument("Cash register " + cashRegisterId, document);
        }

        // A printer's rendering of the document's print tags: a line of symbols, a QR code's text, or a line of text.
        private void PrintDocument(string device, XElement document)
        {
            output.WriteLine($"--- {device} ---");
            foreach (XElement element in document.Descendants().Where(element => !element.HasElements))
            {
                // A line is always drawn 32 characters wide, whereas a real printer fills its own
                // width.
                output.WriteLine(element.Name == "line" ? new string(element.Attribute("symbols").Value[0], 32)
                    : element.Name == "qrcode" ? "[QR] " + element.Value
                    : element.Value);
            }
        }

        public void Info(string message)
        {
            output.WriteLine("INFO " + message);
        }

        public void Warn(string message)
        {
            output.WriteLine("WARN " + message);
        }

        public void Error(string message)
        {
            output.WriteLine("ERROR " + message);
        }

        public void Error(string message, Exception exception)
        {
            output.WriteLine($"ERROR {message}: {exception}");
        }

        public string GetDataStorageDirectoryPath()
        {
            return dataFolder;
        }

        public class Order : IOrder
        {
            public Guid Id { get; set; }
            public decimal ResultSum { get; set; }
            public int Number { get; set; }
        }

        private class ReceiptPrinter : IReceiptPrinter
        {
        }

        private class CashRegister : ICashRegisterInfo
        {
            public Guid Id { get; } = Guid.NewGuid();
        }
    }
}
