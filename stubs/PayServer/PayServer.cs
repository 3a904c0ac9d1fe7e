// Stand-in for the servers that the plug-in talks to: currate.ru (exchange rates), api.mixin.one (top
// assets, transfers by trace) and api.mixpay.me (payment results), in one HttpListener on 127.0.0.1.
// Rates and assets come from its own tables. Transfers and MixPay results come only from payments that
// a payer's POST /pay has recorded: it stands in for the customer's wallet, given the text of the QR
// code printed on the receipt (a mixin://pay text or a mixpay.me pay link).
// Start: mono PayServer.exe [port], 5088 by default.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PayServer
{
    public class Server : IDisposable
    {
        public static readonly Dictionary<string, string> Rates = new Dictionary<string, string>
        {
            ["AEDUSD"] = "0.2723", ["USDAED"] = "3.6725", ["EURUSD"] = "1.0842", ["USDRUB"] = "91.4530",
        };

        public static readonly object[] Assets =
        {
            new { asset_id = "c6d0c728-2624-429b-8e0d-d9d19b6592fa", symbol = "BTC", name = "Bitcoin", price_usd = "67012.5" },
            new { asset_id = "43d61dcd-e413-450d-80b8-101d5e903357", symbol = "ETH", name = "Ether", price_usd = "3481.27" },
            new { asset_id = "4d8c508b-91c5-375b-92b0-ee702ed2dac5", symbol = "USDT", name = "Tether USD", price_usd = "1" },
            new { asset_id = "c94ac88f-4671-3976-b60a-09064f1811e8", symbol = "XIN", name = "Mixin", price_usd = "182.4" },
        };

        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentDictionary<string, JObject> transfers = new ConcurrentDictionary<string, JObject>();
        private readonly ConcurrentDictionary<string, JObject> payments = new ConcurrentDictionary<string, JObject>();

        public Server(string prefix)
        {
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            string prefix = $"http://127.0.0.1:{(args.Length > 0 ? args[0] : "5088")}/";
            using (new Server(prefix))
            {
                Console.WriteLine("PayServer listening on " + prefix);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                using (HttpListenerResponse response = context.Response)
                {
                    object answer = Answer(context.Request);
                    response.StatusCode = answer == null ? 404 : 200;
                    byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer ?? new { error = "not found" }));
                    response.ContentType = "application/json";
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
        }

        private object Answer(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath;
            var query = request.QueryString;
            // currate.ru answers rates only to a request that carries an API key; this stub reads
            // no key and answers any request.
            if (path == "/api/" && query["get"] == "rates")
            {
                var pairs = (query["pairs"] ?? "").Split(',').Where(Rates.ContainsKey);
                return new { status = 200, message = "rates", data = pairs.ToDictionary(pair => pair, pair => Rates[pair]) };
            }
            if (path == "/network/assets/top")
            {
                return new { data = Assets };
            }
            // The Mixin API gives a transfer by trace only to a signed request, but this stub
            // checks no Authorization header and answers every request.
            if (path.StartsWith("/transfers/trace/"))
            {
                return transfers.TryGetValue(path.Substring("/transfers/trace/".Length), out JObject transfer)
                    ? (object)new { data = transfer }
                    : new { error = new { status = 202, code = 404, description = "The endpoint is not found." } };
            }
            if (path == "/v1/payments_result")
            {
                return payments.TryGetValue(query["traceId"] + " " + query["payeeId"], out JObject payment)
                    ? new { code = 0, success = true, data = payment }
                    : new { code = 0, success = true, data = new JObject { ["status"] = "unpaid" } };
            }
            if (path == "/pay" && request.HttpMethod == "POST")
            {
                using (StreamReader reader = new StreamReader(request.InputStream))
                {
                    return Pay(reader.ReadToEnd().Trim());
                }
            }
            return null;
        }

        // What the customer's wallet does with the scanned text: it pays what the text asks for.
        private JObject Pay(string text)
        {
            if (!Uri.TryCreate(text, UriKind.Absolute, out Uri uri))
            {
                return null;
            }
            // Not System.Web's HttpUtility: under Mono, loading System.Web swaps the process's configuration for a web one.
            NameValueCollection query = new NameValueCollection();
            foreach (string[] pair in uri.Query.TrimStart('?').Split('&').Select(pair => pair.Split(new[] { '=' }, 2)))
            {
                query[pair[0]] = Uri.UnescapeDataString(pair.Length > 1 ? pair[1] : "");
            }
            if (uri.Scheme == "mixin" && uri.Host == "pay" && query["trace"] != null)
            {
                return transfers[query["trace"]] = new JObject
                {
                    ["type"] = "transfer", ["snapshot_id"] = Guid.NewGuid().ToString(), ["opponent_id"] = query["recipient"],
                    ["asset_id"] = query["asset"], ["amount"] = query["amount"], ["trace_id"] = query["trace"],
                    ["memo"] = query["memo"] ?? "", ["created_at"] = DateTime.UtcNow,
                };
            }
            if (uri.Host == "mixpay.me" && uri.AbsolutePath == "/pay" && query["traceId"] != null && query["payeeId"] != null)
            {
                return payments[query["traceId"] + " " + query["payeeId"]] = new JObject
                {
                    ["status"] = "success", ["payeeId"] = query["payeeId"], ["traceId"] = query["traceId"],
                    ["settlementAssetId"] = query["settlementAssetId"], ["quoteAssetId"] = query["quoteAssetId"],
                    ["quoteAmount"] = query["quoteAmount"], ["remark"] = query["remark"],
                };
            }
            return null;
        }
    }
}
