using System.Collections.Generic;

namespace AcaPreparer.com.bratalin.soapregcode
{
    /// <summary>
    /// Client of the registration web service at settings.ini [DEBUG] RegcodeServerAddress, called the
    /// same way as the support service (url/Method, form-encoded parameters).
    /// </summary>
    public class SecureRegcodeServer
    {
        public SecureRegcodeServer()
        {
            Url = BratalinSettings.SettingsIni.RegcodeServerAddress;
        }

        public string Url { get; set; }

        /// <summary>
        /// Has the service send the test drive's e-mail to email. Throws when the service can't be reached
        /// or refuses it.
        /// </summary>
        public void sendTestEmail(string regcode, string ein, string password, string email)
        {
            w2status.SupportServices.Post(Url, "sendTestEmail", new Dictionary<string, string>
            {
                { "regcode", regcode }, { "ein", ein }, { "password", password }, { "email", email }
            });
        }
    }
}
