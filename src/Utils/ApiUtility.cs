using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace TelroLia.Utils
{
    /// <summary>
    /// A web API request: the address it is sent to.
    /// </summary>
    public class BaseApi
    {
        public string Url { get; protected set; }
    }

    /// <summary>
    /// Looks up the location of this machine's IP address, on the regional host for China and on
    /// the global host otherwise.
    /// </summary>
    public class QueryIP2Location : BaseApi
    {
        public QueryIP2Location(bool isCN)
        {
            Url = isCN ? "https://cn.vendor.example/api/ip2location" : "https://www.vendor.example/api/ip2location";
        }
    }

    public class ApiSecret
    {
        public string Value { get; set; }
    }

    public static class ApiUtility
    {
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// Sends the request and parses the reply as a JSON object.
        /// </summary>
        public static async Task<JObject> GetJObjectResults(BaseApi api)
        {
            string reply = await Client.GetStringAsync(api.Url);
            return JObject.Parse(reply);
        }

        /// <summary>
        /// The secret is stored hidden and the installer has no key to read it, so this fails and
        /// callers take their uncached path.
        /// </summary>
        public static ApiSecret GetApiSecret(string className, string secret)
        {
            throw new InvalidOperationException($"{className}: no key is available to read the API secret.");
        }
    }
}
