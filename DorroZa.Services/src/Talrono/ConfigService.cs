/*
 * Backs up and restores a device's configuration through its web pages. Reading finds the single
 * configuration-file link on the backup page and downloads that file. Writing uploads the bytes to
 * the restore handler, reads the result from the redirect target and then requests a reboot.
 */
using AngleSharp.Dom;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace DorroZa.Services.Talrono
{
    public class ConfigService : IConfigService, Config.IService
    {
        public ConfigService(IWebService webService)
        {
            if (webService == null)
                throw new ArgumentNullException("webService");

            m_webService = webService;
        }

        #region IConfigService Members

        public async Task<byte[]> GetRunningConfigurationAsync(IDeviceReference deviceReference, CancellationToken cancellationToken)
        {
            var doc = await m_webService.GetDocumentAsync(deviceReference, ConfigUri, cancellationToken);

            var uris = doc.Descendents<AngleSharp.Html.Dom.IHtmlAnchorElement>().Where(e => e.HasAttribute("href")).Where(e => s_configFilePath.IsMatch(e.Attributes["href"].Value)).Select(e => e.Attributes["href"].Value).ToArray();
            // Zero or several matching links are both treated as an incompatible device, so the
            // Single call below cannot fail.
            if (uris.Length != 1)
                throw new System.Exception("Device not compatible.");

            string configFilePath = uris.Single();
            return await m_webService.DownloadAsByteArray(deviceReference, configFilePath, cancellationToken);
        }

        public async Task SetRunningConfigurationAsync(IDeviceReference deviceReference, byte[] configurationFileContents, CancellationToken cancellationToken)
        {
            // The file is sent as a read-only stream under "restore", together with a fixed
            // upload=Upload field.
            var requestData = new Dictionary<string, object>
            {
                ["restore"] = new MemoryStream(configurationFileContents, writable: false),
                ["upload"] = "Upload"
            };

            var uri = await m_webService.PostValuesAsync(deviceReference, "/cgi/restore", requestData, cancellationToken);
            if (uri == null)
                throw new System.Exception("Device not compatible.");

            // The redirect target carries the outcome: ret=1 means accepted and ret=0 means
            // rejected. Any other target is reported with its full URI, and only an accepted file
            // leads on to the reboot request.
            if (uri.PathAndQuery == "/config/backup.asp?ret=0")
                throw new System.Exception("Configuration file not accepted.");
            else if (uri.PathAndQuery != "/config/backup.asp?ret=1")
                throw new System.Exception(String.Format("Unknown URI redirect: {0}", uri));

            // Request reboot
            await m_webService.PostValuesAsync(deviceReference, "/config/reboot.asp", new Dictionary<string, object> { ["subm"] = "Yes" }, cancellationToken);
        }

        #endregion

        private readonly IWebService m_webService;
        private const string ConfigUri = "/config/backup.asp";

        /// <summary>
        /// Matches hrefs like /configurationfiles/name.ccd in any case. A dot is not allowed in the
        /// name, and full URLs with a host do not match.
        /// </summary>
        private static readonly Regex s_configFilePath = new Regex(@"^\/configurationfiles\/[^\.]+\.ccd$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
    }
}
