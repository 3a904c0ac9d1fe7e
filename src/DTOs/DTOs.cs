/*
 * Declares the shapes that Newtonsoft.Json fills when reading JSON replies: a code with a list of
 * destination and amount entries, a code with a status string, and a list of transactions. Each
 * JsonProperty attribute binds a property to its exact JSON key, so renaming a C# property leaves
 * parsing unchanged.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LormeDor.Front.CryptoMixin.DTOs
{
    public class PaymentInfo
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("data")]
        public List<PaymentInfoData> Data { get; set; }

        /// <summary>
        /// Nested, so outside code names it PaymentInfo.PaymentInfoData.
        /// </summary>
        public class PaymentInfoData
        {
            [JsonProperty("destination")]
            public string Destination { get; set; }

            [JsonProperty("paymentAmount")]
            public decimal PaymentAmount { get; set; }

            [JsonProperty("quoteAmount")]
            public decimal QuoteAmount { get; set; }
        }
    }

    public class PaymentResult
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("data")]
        public PaymentResultData Data { get; set; }
    }

    public class PaymentResultData
    {
        [JsonProperty("status")]
        public string Status { get; set; }
    }


    public class Transactions
    {
        [JsonProperty("data")]
        public List<Transaction> Data { get; set; }
    }

    public class Transaction
    {
        /// <summary>
        /// Binds the snake_case key created_at; Newtonsoft converts its date text into a DateTime.
        /// </summary>
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("confirmations")]
        public int Confirmations { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }
    }
}
