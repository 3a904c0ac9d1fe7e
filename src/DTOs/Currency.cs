/*
 * Shape of the JSON cached in Currency.json: a status, a message and a data object whose AEDUSD
 * string SearchWpf parses as the rate.
 */
namespace LormeDor.Front.CryptoMixin.DTOs
{
    public class Data
    {
        [Newtonsoft.Json.JsonProperty("AEDUSD")]
        public string AEDUSD { get; set; }
    }

    public class Currency
    {
        [Newtonsoft.Json.JsonProperty("status")]
        public int Status { get; set; }

        [Newtonsoft.Json.JsonProperty("message")]
        public string Message { get; set; }

        [Newtonsoft.Json.JsonProperty("data")]
        public Data Data { get; set; }
    }
}
