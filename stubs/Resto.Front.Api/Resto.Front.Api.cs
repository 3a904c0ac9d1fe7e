// Stand-in for iikoFront's Resto.Front.Api assembly, which no package registry serves: only the types
// and members that the CryptoMixin plug-in uses, in the namespaces that its files name. The host
// (iikoFront, here stubs/FrontHost) fills PluginContext with its services.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
        public static ILog Log { get; set; }
        public static IIntegrationService Integration { get; set; }
    }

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

    public interface IIntegrationService
    {
        string GetDataStorageDirectoryPath();
    }

    public interface IOperationService
    {
        IDisposable RegisterPaymentSystem(IExternalPaymentProcessor paymentProcessor, bool canProcessPaymentReturnWithoutOrder);
        void AddNotificationMessage(string message, string source);
        void AddErrorMessage(string message, string source);
        IOrder GetOrderById(Guid orderId);
        IReceiptPrinter TryGetReceiptChequePrinter(bool fiscal);
        void Print(IReceiptPrinter printer, XElement document);
        IReadOnlyList<ICashRegisterInfo> GetCashRegisterInfos();
        void PrintReceiptCheque(Guid cashRegisterId, XElement document);
    }

    public interface IExternalPaymentProcessor : IDisposable
    {
        string PaymentSystemKey { get; }
        string PaymentSystemName { get; }
        bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context);
        void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);
        void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void Pay(decimal sum, IOrder order, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);
        void PaySilently(decimal sum, Guid orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);
        void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager);
        void ReturnPaymentWithoutOrder(decimal sum, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager);
    }
}

namespace Resto.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        /// <summary>
        /// The module id is dropped here. In iikoFront the attribute carries the id so that the
        /// host can check the plug-in's licence, but nothing here reads it.
        /// </summary>
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
        }
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface IUser
    {
    }

    public interface ICredentials
    {
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface IPointOfSale
    {
    }
}

namespace Resto.Front.Api.Data.Orders
{
    /// <summary>
    /// Only two members here, where iikoFront's IOrder has many more, among them the order's Id.
    /// </summary>
    public interface IOrder
    {
        decimal ResultSum { get; }
        int Number { get; }
    }

    public interface IPaymentItem
    {
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentDataContext
    {
    }
}

namespace Resto.Front.Api.Data.Print
{
    public interface IReceiptPrinter
    {
    }
}

namespace Resto.Front.Api.Data.Device
{
    public interface ICashRegisterInfo
    {
        Guid Id { get; }
    }
}

namespace Resto.Front.Api.Data.Cheques
{
    public class ReceiptSlip
    {
        public XElement Doc { get; set; }
    }
}

namespace Resto.Framework.Common.Print.Tags.Xml
{
    public class QRCode : XElement
    {
        public QRCode(string text) : base("qrcode", text)
        {
        }
    }

    public class Center : XElement
    {
        public Center(params object[] content) : base("center", content)
        {
        }
    }

    public class F0 : XElement
    {
        public F0(string text) : base("f0", text)
        {
        }
    }

    public class F1 : XElement
    {
        public F1(string text) : base("f1", text)
        {
        }
    }

    public class F2 : XElement
    {
        public F2(string text) : base("f2", text)
        {
        }
    }
}
