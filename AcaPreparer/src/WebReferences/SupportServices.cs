using System.Collections.Generic;
using System.Net.Http;
using System.Xml.Linq;

namespace AcaPreparer.com.bratalin.w2status
{
    /// <summary>
    /// Client of the support web service at settings.ini [DEBUG] W2StatusServerAddress (the service the
    /// audit file's status refresh uses). Calls go by the service's HTTP POST binding: url/Method with the
    /// parameters form-encoded; the answer is an XML element holding the result.
    /// </summary>
    public class SupportServices
    {
        public SupportServices()
        {
            Url = BratalinSettings.SettingsIni.W2StatusServerAddress;
        }

        public string Url { get; set; }

        /// <summary>
        /// Stores the filer's audit file with the service; output gets the service's answer. Throws when
        /// the service can't be reached or refuses it.
        /// </summary>
        public void StoreAuditFile(string key, string ein, string formType, string year, string md5, string content, ref string output)
        {
            output = Post(Url, "StoreAuditFile", new Dictionary<string, string>
            {
                { "key", key }, { "ein", ein }, { "formType", formType }, { "year", year }, { "md5", md5 }, { "content", content }
            });
        }

        internal static string Post(string url, string method, Dictionary<string, string> parameters)
        {
            using (var client = new HttpClient())
            using (var response = client.Send(new HttpRequestMessage(HttpMethod.Post, url.TrimEnd('/') + "/" + method) { Content = new FormUrlEncodedContent(parameters) }))
            {
                response.EnsureSuccessStatusCode();
                return XDocument.Load(response.Content.ReadAsStream()).Root.Value;
            }
        }
    }
}
