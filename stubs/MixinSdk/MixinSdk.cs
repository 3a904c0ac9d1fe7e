// Stand-in for the MixinSdk package, which no package registry serves: MixinApi with the calls that the
// plug-in makes. It makes real HTTP GETs of the Mixin API at the base URL that the host's config sets
// in appSettings "MixinApiUrl" (default https://api.mixin.one). It signs no request.
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using MixinSdk.Bean;
using MixinSdk.Utils;
using Newtonsoft.Json.Linq;

namespace MixinSdk
{
    public class MixinApi
    {
        /// <summary>
        /// All five arguments are dropped here, whereas the real SDK keeps them to sign its
        /// requests.
        /// </summary>
        public void Init(string clientId, string clientSecret, string sessionId, string pinToken, string privateKey)
        {
        }

        public List<Asset> TopAssets()
        {
            return MixinHttp.Get("/network/assets/top").ToObject<List<Asset>>();
        }

        public Transfer ReadTransfer(string traceId)
        {
            return MixinHttp.Get("/transfers/trace/" + traceId).ToObject<Transfer>();
        }
    }

    public class MixinException : System.Exception
    {
        public MixinException(string message) : base(message)
        {
        }
    }
}

namespace MixinSdk.Bean
{
    public class Asset
    {
        public string asset_id { get; set; }
        public string name { get; set; }
        public string price_usd { get; set; }
    }

    public class Transfer
    {
        public string trace_id { get; set; }
        public string asset_id { get; set; }
        public string amount { get; set; }
        public string memo { get; set; }
    }
}

namespace MixinSdk.Utils
{
    public static class MixinHttp
    {
        public static string BaseUrl => ConfigurationManager.AppSettings["MixinApiUrl"] ?? "https://api.mixin.one";

        // The Mixin API answers {"data": ...}, or {"error": {...}} where it has no such thing.
        public static JToken Get(string path)
        {
            using (var client = new WebClient())
            {
                var answer = JObject.Parse(client.DownloadString(BaseUrl + path));
                if (answer["error"] != null)
                {
                    throw new MixinException((string)answer["error"]["description"]);
                }
                return answer["data"];
            }
        }
    }
}
