/*
 * Uploads a firmware file to a device through its web pages and starts the upgrade, checking the
 * device's JSON upgrade state before and after the upload. The steps run in a fixed order: the
 * state must be Idle, the file is posted with progress reports, the state must become ValidFile,
 * and then the upgrade is triggered. If any step after the upload fails, a cancel request is sent
 * before the error is rethrown. The async web calls are blocked on with Wait or Result, so Upgrade
 * itself runs synchronously.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DorroZa.Common;

namespace DorroZa.Services.Talrono
{
    public class FirmwareService : IFirmwareService
    {
        public FirmwareService(IFileSystemService fileSystemService, ILog log, IWebService webService)
        {
            if (fileSystemService == null)
                throw new ArgumentNullException("fileSystemService");
            if (log == null)
                throw new ArgumentNullException("log");
            if (webService == null)
                throw new ArgumentNullException("webService");

            m_fileSystemService = fileSystemService;
            m_log = log;
            m_webService = webService;
        }

        #region IFirmwareService Members

        public void Upgrade(IDeviceReference deviceReference, FirmwareFile firmware, Action<long, long> uploadCallback, CancellationToken cancellationToken)
        {
            try
            {
                CheckDeviceState(deviceReference, "Idle", cancellationToken);
                UploadFirmwareFile(deviceReference, firmware, uploadCallback, cancellationToken);
                // Once the file is on the device, any failure here, including cancellation through
                // the token, sends a cancel request before the original exception is rethrown.
                try
                {
                    CheckDeviceState(deviceReference, ValidFileState, cancellationToken);
                    PerformUpgrade(deviceReference, cancellationToken);
                }
                catch
                {
                    CancelFirmwareUpgrade(deviceReference);
                    throw;
                }
            }
            catch (AggregateException ex)
            {
                ex.UnpackSingleAggregatedOrSelf().Rethrow();
            }
        }

        #endregion

        private void PerformUpgrade(IDeviceReference deviceReference, CancellationToken cancellationToken)
        {
            var data = new Dictionary<string, object>();
            data["ugo"] = "Upgrade";
            m_webService.PostValuesAsync(deviceReference, "/config/backup.asp", data, cancellationToken).Wait(cancellationToken);
        }

        private void CancelFirmwareUpgrade(IDeviceReference deviceReference)
        {
            // CancellationToken.None lets the cancel still be posted after the caller's token has
            // been cancelled. A failure here is only logged, so the exception from Upgrade is the
            // one that propagates.
            try
            {
                var data = new Dictionary<string, object>();
                data["ucl"] = "Cancel+Upgrade";
                m_webService.PostValuesAsync(deviceReference, "/config/backup.asp", data, CancellationToken.None).Wait();
            }
            catch (Exception ex)
            {
                m_log.Error(String.Format("Cancel firmware upgrade failed. IpAddress: {0}", deviceReference.IpAddress), ex.UnpackSingleAggregatedOrSelf());
            }
        }

        private void UploadFirmwareFile(IDeviceReference deviceReference, FirmwareFile firmware, Action<long, long> uploadCallback, CancellationToken cancellationToken)
        {
            // FileShare.None stops other handles from opening the file while it is being sent.
            using (var stream = m_fileSystemService.OpenFileStream(firmware.Path, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                var fileSize = stream.Length;
                var sizeReadSoFar = 0L;

                var snooper = new StreamSnooper(stream);
                // Each read the web service makes through the snooper adds to a running total, and
                // the callback receives (file size, bytes so far). For example, a 1000-byte file
                // read 300 then 100 bytes gives (1000, 300) and then (1000, 400).
                snooper.ReadPerformed += (bytes, offset, length, result) =>
                {
                    sizeReadSoFar += result;
                    uploadCallback.Invoke(fileSize, sizeReadSoFar);
                };

                var data = new Dictionary<string, object>();
                data["file1"] = snooper;
                m_webService.PostValuesAsync(deviceReference, "/cgi/upload", data, cancellationToken).Wait(cancellationToken);
            }
        }

        private void CheckDeviceState(IDeviceReference deviceReference, string wantedState, CancellationToken cancellationToken)
        {
            // Fetches the upgrade-data JSON and returns at once if UpgradeState equals
            // wantedState.
            var data = JsonConvert.DeserializeObject<UpgradeData>(m_webService.GetDocumentAsStringAsync(deviceReference, upgradeDataPageUri, cancellationToken).Result);
            if (data.UpgradeState == wantedState)
                return;
            if (wantedState == "Idle")
                throw new Exception("Upgrade already in progress.");
            // Idle when ValidFile was wanted is reported as an aborted upgrade. Any other state is
            // reported with FailureReason, or "Unknown reason" when it or UpgradeFailure is
            // missing. Wanted states other than Idle and ValidFile fall through without an error.
            if (wantedState == ValidFileState)
            {
                if (data.UpgradeState == "Idle")
                    throw new Exception("Upgrade unexpectedly aborted.");
                else
                    throw new Exception(String.Format("Upgrade failed: {0}", data.UpgradeFailure?.FailureReason ?? "Unknown reason"));
            }
        }

        #region Json DTO

        /// <summary>
        /// Json.NET fills these properties by name from the upgrade-data JSON.
        /// </summary>
        private class UpgradeData
        {
            public string UpgradeState { get; set; }
            public UpgradeFailure UpgradeFailure { get; set; }
        }

        private class UpgradeFailure
        {
            public string FailureReason { get; set; }
        }

        #endregion

        #region Private Constants

        private const string ValidFileState = "ValidFile";
        private const string upgradeDataPageUri = "/json/upgrade-data.asp";

        #endregion

        private readonly IWebService m_webService;
        private readonly IFileSystemService m_fileSystemService;
        private readonly ILog m_log;
    }
}
