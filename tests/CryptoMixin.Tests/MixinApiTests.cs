using System;
using System.Linq;
using LormeDor.Front.CryptoMixin.ApiClient;
using MixinSdk.Bean;
using Newtonsoft.Json.Linq;
using PayServer;
using Xunit;

namespace CryptoMixin.Tests
{
    public class MixinApiTests : HostTest
    {
        [Fact]
        public void GetAssetsGivesTheTopAssets()
        {
            // Both sides are reduced to id, name and USD price, the three fields of Asset.
            Assert.Equal(
                Server.Assets.Select(JObject.FromObject).Select(asset => $"{asset["asset_id"]} {asset["name"]} {asset["price_usd"]}"),
                new Client().GetAssets().Select(asset => $"{asset.asset_id} {asset.name} {asset.price_usd}"));
        }

        [Fact]
        public void GetTransferGivesTheTransferOnceTheCustomerPaid()
        {
            Client client = new Client();
            string trace = Guid.NewGuid().ToString();
            Assert.Null(client.GetTransfer(trace));

            // Posting this text records a transfer under the trace, which GetTransfer gave as null
            // just above.
            CustomerPays($"mixin://pay?recipient=YOUR_RECIPIENT_ID&asset=c6d0c728-2624-429b-8e0d-d9d19b6592fa&amount=0.0001&trace={trace}");

            Transfer transfer = client.GetTransfer(trace);
            Assert.Equal(trace, transfer.trace_id);
            Assert.Equal("0.0001", transfer.amount);
        }
    }
}
