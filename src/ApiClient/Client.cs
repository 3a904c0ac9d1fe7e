/*
 * Wraps the Mixin SDK for the payment flow. The constructor initializes a MixinApi with bot
 * credentials from the plugin settings, so every instance is ready for GetAssets and GetTransfer.
 * The static CheckPayment queries MixPay directly over HTTP and needs no instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using LormeDor.Front.CryptoMixin.DTOs;
using MixinSdk;
using MixinSdk.Bean;
using Newtonsoft.Json;

namespace LormeDor.Front.CryptoMixin.ApiClient
{
    public class Client
    {
        private MixinApi mixinClient;

        private string token;

        private readonly string baseUrl = "https://api.mixin.one";
        private static string clientId = Properties.Settings.Default.ClientId;
        // 机器人app密钥
        private static string clientSecret = Properties.Settings.Default.ClientSecret;
        // 机器人sessionId
        private static string sessionId = Properties.Settings.Default.SessionId;
        // 机器人生成的pinToken
        private static string pinToken = Properties.Settings.Default.PinToken;
        // 机器人运算pin，用户自行设置的pin
        private static string pinCode = Properties.Settings.Default.PinCode;
        // 运算所需的私钥
        private static string privateKey = Properties.Settings.Default.PrivateKey;

        public Client()
        {
            this.mixinClient = new MixinApi();

            // The credentials are static fields read from settings once, when the class is first
            // used, so settings changed later do not reach new clients.
            this.mixinClient.Init(Client.clientId, Client.clientSecret, Client.sessionId, Client.pinToken, Client.privateKey);
        }

        public List<Asset> GetAssets()
        {
            return this.mixinClient.TopAssets();
        }

        public Transfer GetTransfer(string traceId)
        {
            // Any exception from the lookup becomes null, which the PaySilently poll loop treats
            // as the transfer not having arrived yet.
            try
            {
                return this.mixinClient.ReadTransfer(traceId);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        // MixPay's result of the payment with this traceId to this payee; true once it is "success".
        public static bool CheckPayment(int timeout, string traceId, string payeeId)
        {
            WebRequest request = WebRequest.Create($"{Properties.Settings.Default.MixPayApiUrl}/v1/payments_result?traceId={traceId}&payeeId={payeeId}");
            // timeout is in seconds and WebRequest.Timeout takes milliseconds, so 30 becomes
            // 30000.
            request.Timeout = timeout * 1000;
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                PaymentResult result = JsonConvert.DeserializeObject<PaymentResult>(reader.ReadToEnd());
                // A missing data object yields null, which compares unequal, so the result is
                // false rather than an exception.
                return result.Data?.Status == "success";
            }
        }
    }
}
