/*
 * Checks what starting the plug-in does on a new host. It registers the Mixin Coin and MixPay Coin
 * payment types and notifies that it launched. It also writes the fetched AED to USD rate into
 * Currency.json in the data folder, even where an older file is already there.
 */
using System.IO;
using LormeDor.Front.CryptoMixin.DTOs;
using Newtonsoft.Json;
using PayServer;
using Xunit;

namespace CryptoMixin.Tests
{
    public class StartTests : HostTest
    {
        [Fact]
        public void StartRegistersBothPaymentTypesAndSavesTheRate()
        {
            plugin = host.StartPlugin();

            Assert.Equal(new[] { "Mixin Coin", "MixPay Coin" }, host.PaymentSystems.Keys);
            Assert.Contains("Notification from CryptoMixinPlugin: Mixin plugin launched!", Output);
            Currency currency = JsonConvert.DeserializeObject<Currency>(File.ReadAllText(Path.Combine(dataFolder, "Currency.json")));
            Assert.Equal(Server.Rates["AEDUSD"], currency.Data.AEDUSD);

            plugin.Dispose();
            // Set to null so that the base class's Dispose does not dispose the plug-in a second
            // time.
            plugin = null;
            Assert.Empty(host.PaymentSystems);
        }

        [Fact]
        public void StartReplacesAnOldCurrencyFileWithTheFetchedRate()
        {
            // The rate 0.1111 differs from the server's, so a file left in place would fail the
            // check below.
            File.WriteAllText(Path.Combine(dataFolder, "Currency.json"), "{\"data\":{\"AEDUSD\":\"0.1111\"}}");

            plugin = host.StartPlugin();

            Currency currency = JsonConvert.DeserializeObject<Currency>(File.ReadAllText(Path.Combine(dataFolder, "Currency.json")));
            Assert.Equal(Server.Rates["AEDUSD"], currency.Data.AEDUSD);
        }
    }
}
