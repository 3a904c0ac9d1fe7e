/*
 * Tests the MixPay payment type from start to end. Each test starts the plug-in on a host of its
 * own and pays an order. The QR code that the plug-in prints is read back from the host's output
 * and posted to the PayServer as the customer's payment, so the waiting payment can end.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using FrontHost;
using Xunit;

namespace CryptoMixin.Tests
{
    public class MixPayTests : HostTest
    {
        public MixPayTests()
        {
            plugin = host.StartPlugin();
        }

        /// <summary>
        /// The payment prints its link on another thread while it waits, so this checks the host's
        /// output every 100 ms, up to 100 times (about ten seconds), and takes the text after the
        /// first "[QR] " it finds.
        /// </summary>
        private string PrintedQrCode()
        {
            for (int i = 0; i < 100; i++)
            {
                Match qr = Regex.Match(Output, @"\[QR\] (\S+)");
                if (qr.Success)
                {
                    return qr.Groups[1].Value;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("No QR code was printed");
        }

        [Fact]
        public async Task PaymentPrintsThePayLinkAndEndsOnceTheCustomerPaid()
        {
            // Pay does not return until the customer pays or the time out ends, so it runs on a
            // task of its own. Under ru-RU the decimal separator is a comma, yet the link asserted
            // below must still read 25.50.
            Task<Exception> payment = Task.Run(() =>
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
                return host.Pay("MixPay Coin", 25.50m);
            });

            string link = PrintedQrCode();
            Host.Order order = host.Orders.Values.Single();
            Assert.Equal("https://mixpay.me/pay?payeeId=test-payee&settlementAssetId=test-settlement-asset&quoteAssetId=usd"
                + $"&quoteAmount=25.50&traceId={order.Id}&remark=iiko%20order%20%23{order.Number}", link);
            // Nobody has paid the link yet, so the payment must still be waiting here.
            Assert.False(payment.IsCompleted);

            CustomerPays(link);
            Assert.Null(await payment);
        }

        [Fact]
        public void PaymentThatNobodyMakesFailsAfterTheTimeOut()
        {
            // No customer pays here, so this call takes as long as the plug-in's payment time out
            // before it returns the failure.
            Exception failure = host.Pay("MixPay Coin", 12m);

            Assert.Equal("Payment failed", failure.Message);
            Assert.IsType<TimeoutException>(failure.InnerException);
        }

        [Fact]
        public void PaymentWithoutAReceiptPrinterFails()
        {
            // With no printer, the host's TryGetReceiptChequePrinter gives null, and the payment
            // ends before any link is printed.
            host.HasReceiptPrinter = false;

            Assert.Equal("QR code printing failed", host.Pay("MixPay Coin", 12m).Message);
        }
    }
}
