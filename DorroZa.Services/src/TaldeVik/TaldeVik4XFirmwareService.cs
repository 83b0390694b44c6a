/*
 * UpgradeWithObserver wraps an async worker so that each way it ends is logged and forwarded to
 * the caller. The worker logs in as admin over HTTP, opens the firmware page and checks for
 * secondary support. It then either enables upload and streams the image, or posts a request for
 * the device to fetch it from a server. Finally it classifies the resulting page text. After a
 * successful primary upgrade to a version that is unknown or does not fulfil 4.15.0, it waits for
 * the reboot and retries a CLI copy of running to startup configuration up to ten times. Upload
 * progress reaches the caller through a callback hooked into the file stream's reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Cli;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Common;

namespace DorroZa.Services.TaldeVik
{
    /// <summary>
    /// Upgrades TaldeVik 4.x firmware through the device web interface, either by uploading the image
    /// or by having the device fetch it from a file server. Afterwards it may save running
    /// configuration to startup on affected versions.
    /// </summary>
    public class TaldeVik4XFirmwareService : ITaldeVik4XFirmwareService
    {
        private readonly IDorroZaHttpSessionFactory m_httpSessionFactory;
        private readonly global::DorroZa.Common.IFileSystemService m_fileSystemService;
        private readonly global::DorroZa.Cli.IInterpreterFactory m_interpreterFactory;
        private readonly log4net.ILog m_log;
        /// <summary>
        /// Supplies the reboot wait before the CLI step and the delay between CLI connect attempts.
        /// </summary>
        private readonly IFirmwareUpgradeTimeoutValues m_firmwareUpgradeTimeoutValues;

        public TaldeVik4XFirmwareService(IDorroZaHttpSessionFactory httpSessionFactory, IFileSystemService fileSystemService, IInterpreterFactory interpreterFactory, log4net.ILog log, IFirmwareUpgradeTimeoutValues firmwareUpgradeTimeoutValues)
        {
            if (httpSessionFactory == null)
            {
                throw new ArgumentNullException(nameof(httpSessionFactory));
            }

            if (fileSystemService == null)
            {
                throw new ArgumentNullException(nameof(fileSystemService));
            }

            if (interpreterFactory == null)
            {
                throw new ArgumentNullException(nameof(interpreterFactory));
            }

            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }

            if (firmwareUpgradeTimeoutValues == null)
            {
                throw new ArgumentNullException(nameof(firmwareUpgradeTimeoutValues));
            }

            m_httpSessionFactory = httpSessionFactory;
            m_fileSystemService = fileSystemService;
            m_interpreterFactory = interpreterFactory;
            m_log = log;
            m_firmwareUpgradeTimeoutValues = firmwareUpgradeTimeoutValues;
        }

        public Task Upgrade(Uri uri, FirmwareFile firmwareFile, string server, bool secondary, bool upload, string adminPassword, CancellationToken cancellationToken)
        {
            // A no-op progress callback lets the upload path invoke it without null checks.
            return UpgradeWithObserver(uri, firmwareFile, server, secondary, upload, adminPassword, (x, y) => { }, cancellationToken);
        }

        public Task UpgradeWithObserver(Uri uri, FirmwareFile firmwareFile, string server, bool secondary, bool upload, string adminPassword, Action<long, long> uploadCallback, CancellationToken cancellationToken)
        {
            try
            {
                // The inner task's outcome is forwarded to a separate completion source so each
                // exit path is logged. Faults are set with the inner exceptions, so awaiting
                // callers see the original error.
                var tcs = new TaskCompletionSource<object>();

                // The worker is async, so even its early argument check surfaces as a faulted task
                // handled in this continuation rather than as a throw reaching the catch below.
                UpgradeWithObserverAux(uri, firmwareFile, server, secondary, upload, adminPassword, uploadCallback, cancellationToken).ContinueWith(t =>
                {
                    // Cancellation is tested first; a faulted task reaches the next branch, and
                    // anything else counts as success.
                    if (t.Status == TaskStatus.Canceled)
                    {
                        m_log.Debug("Exiting upgrade task as canceled");
                        tcs.SetCanceled();
                    }
                    else if (t.Exception != null)
                    {
                        m_log.Debug("Exiting upgrade task with exception");
                        // InnerExceptions unwraps the AggregateException, so the returned task
                        // faults with the worker's own exceptions instead of a nested aggregate.
                        tcs.SetException(t.Exception.InnerExceptions);
                    }
                    else
                    {
                        m_log.Debug("Exiting upgrade task normally");
                        tcs.SetResult(null);
                    }
                });

                return tcs.Task;
            }
            catch (System.Exception e)
            {
                m_log.Debug("Upgrade task never started: exception thrown right away", e);
                throw;
            }
        }

        private async Task UpgradeWithObserverAux(Uri uri, FirmwareFile firmwareFile, string server, bool secondary, bool upload, string adminPassword, Action<long, long> uploadCallback, CancellationToken cancellationToken)
        {
            m_log.Debug($"Entering UpgradeWithObserver...");
            // A server is required only for the file-server path; the upload path uses it only in
            // error messages.
            if (!upload && server == null)
            {
                throw new ArgumentNullException(nameof(server));
            }

            // The session has no timeout of its own; only the upload POST gets a time limit,
            // through the linked token below.
            var session = m_httpSessionFactory.CreateAuthSession(uri, "admin", adminPassword, Timeout.InfiniteTimeSpan);

            m_log.Debug("TaldeVik4XFirmwareService: Logged in");

            var formData = new Dictionary<string, string> { { "action", "firmware" }, };
            // The body of the firmware page is kept so the secondary check below can search it.
            var response = await session.PostFormAsync("/", formData , cancellationToken);
            m_log.Debug($"TaldeVik4XFirmwareService: POST / (action=firmware), status = {response.StatusCode}");

            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException($"HTTP response {response.StatusCode} during firmware upgrade form building, uri = {uri}, imageFilePath = {firmwareFile.Path}, server = {server}, secondary = {secondary}, upload = {upload}.");
            }

            var responseAsString = await response.Content.ReadAsStringAsync();
            m_log.Debug($"TaldeVik4XFirmwareService: configContents read");

            // A case-sensitive substring search anywhere in the page; if the word is absent, a
            // secondary upgrade fails here before anything is sent.
            if ((secondary) && (!responseAsString.Contains("secondary")))
            {
                throw new ApplicationException($"Secondary firmware upgrade not supported, uri = {uri}, imageFilePath = {firmwareFile.Path}, server = {server}, secondary = {true}, upload = {upload}.");
            }

            if (upload)
            {
                // Upload must be enabled first, and the response must contain "upload_enabled",
                // before the image is posted.
                var enableFormData = new Dictionary<string, string> { { "action", "firmware" }, { "command", "enable_upload" }, };
                response = await session.PostFormAsync("/", enableFormData, cancellationToken);
                m_log.Debug($"TaldeVik4XFirmwareService: POST / (action=firmware, command=enable_upload), status = {response.StatusCode}");

                if (!response.IsSuccessStatusCode)
                {
                    throw new ApplicationException($"HTTP response {response.StatusCode} during firmware upgrade upload form building, uri = {uri}, imageFilePath = {firmwareFile.Path}, server = {server}, secondary = {secondary}, upload = {true}.");
                }

                responseAsString = await response.Content.ReadAsStringAsync();
                m_log.Debug($"TaldeVik4XFirmwareService: configContents read (enable_upload)");

                if (!responseAsString.Contains("upload_enabled"))
                {
                    throw new ApplicationException($"Firmware upload not enabled, uri = {uri}, imageFilePath = {firmwareFile.Path}, server = {server}, secondary = {secondary}, upload = {true}.");
                }

                // Caps the upload at one hour: the linked token cancels the POST when the caller
                // cancels or when the hour elapses, and both sources are disposed afterwards.
                using (CancellationTokenSource uploadTimeoutSource = new CancellationTokenSource(TimeSpan.FromHours(1)))
                {
                    using (var combinedTimeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, uploadTimeoutSource.Token))
                    {
                        // The file is opened when the content is built here, and its bytes are
                        // read while the request is sent, which is what drives the progress
                        // callback.
                        response = await session.PostAsync("/", BuildUploadUpgradeFormContent(firmwareFile.Path, secondary, uploadCallback), combinedTimeoutSource.Token);
                        m_log.Debug($"TaldeVik4XFirmwareService: POST / (action=firmware, command=file_upgrade), status = {response.StatusCode}");

                        if (!response.IsSuccessStatusCode)
                        {
                            throw new ApplicationException($"HTTP response {response.StatusCode} during firmware upgrade upload, uri = {uri}, imageFilePath = {firmwareFile.Path}, server = {server}, secondary = {secondary}, upload = {true}.");
                        }

                        responseAsString = await response.Content.ReadAsStringAsync();
                        m_log.Debug($"TaldeVik4XFirmwareService: configContents read (file_upgrade)");
                    }
                }
            }
            else
            {
                // The device is asked to fetch the image itself, so only the file's Name goes in
                // the form, while the upload path uses its Path.
                response = await session.PostAsync("/", BuildFtpUpgradeFormContent(firmwareFile.Name, server, secondary), cancellationToken);
                m_log.Debug($"TaldeVik4XFirmwareService: POST / (action=firmware, command=upgrade), status = {response.StatusCode}");

                if (!response.IsSuccessStatusCode)
                {
                    throw new ApplicationException($"HTTP response {response.StatusCode} during firmware upgrade FTP upload, uri = {uri}, imageFilePath = {firmwareFile.Path}, server = {server}, secondary = {secondary}, upload = {false}.");
                }

                responseAsString = await response.Content.ReadAsStringAsync();
                m_log.Debug($"TaldeVik4XFirmwareService: configContents read (upgrade)");
            }

            // The final page text decides the outcome for both paths. Only a primary upgrade to a
            // possibly affected version triggers the copy step: for example, 4.14.2 does, and a
            // secondary upgrade never does.
            if (responseAsString.Contains("Flashing completed OK") || responseAsString.Contains("Upgrade completed OK"))
            {
                if (!secondary && UpgradedVersionIsPossiblyAffectedVersion(firmwareFile.Version))
                {
                    CopyRunToStartOnOlderDevices(uri, adminPassword, cancellationToken);
                }
            }
            else if (responseAsString.Contains("Signature check FAILED") || responseAsString.Contains("Failed verifying signature") || responseAsString.Contains("Unsupported image format"))
            {
                // Signature and image-format messages map to one distinct error; any other page
                // text is a generic failure.
                throw new ApplicationException($"Failed verifying signature, uri = {uri}, imageFilePath = {firmwareFile.Path}, server = {server}, secondary = {secondary}, upload = {upload}.");
            }
            else
            {
                throw new ApplicationException($"Failed upgrade, uri = {uri}, imageFilePath = {firmwareFile.Path}, server = {server}, secondary = {secondary}, upload = {upload}.");
            }
        }

        private System.Net.Http.MultipartFormDataContent BuildUploadUpgradeFormContent(string fileName, bool secondary, Action<long, long> uploadCallback)
        {
            // The multipart body carries the same action and command fields as a form post, with
            // target_image added only for the secondary image.
            var formData = new Dictionary<string, string> { { "action", "firmware" }, { "command", "file_upgrade" }, };

            if (secondary)
            {
                formData.Add("target_image", "secondary");
            }

            var formContent = new System.Net.Http.MultipartFormDataContent();

            foreach (var kvp in formData)
            {
                formContent.Add(new System.Net.Http.StringContent(kvp.Value), kvp.Key);
            }

            // The stream is passed on to the content below rather than read here, so its reads
            // happen during the POST.
            var fileStream = m_fileSystemService.OpenFileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);

            // The total is captured once and reported unchanged with every progress update.
            var fileSize = fileStream.Length;
            long sizeReadSoFar = 0;

            var snooper = new StreamSnooper(fileStream);
            snooper.ReadPerformed += (bytes, offset, length, result) =>
            {
                // Each read adds its result to the running total. For example, reads returning
                // 4096 and then 4096 bytes report (total, 4096) and then (total, 8192).
                sizeReadSoFar += result;
                uploadCallback.Invoke(fileSize, sizeReadSoFar);
            };

            // The image is sent under the field name fw_file with a fixed file name, not the local
            // file's name.
            formContent.Add(new System.Net.Http.StreamContent(snooper), "fw_file", "fw_file.img");

            return formContent;
        }

        private System.Net.Http.FormUrlEncodedContent BuildFtpUpgradeFormContent(string fileName, string server, bool secondary)
        {
            // FormUrlEncodedContent encodes the server and image name, so special characters in
            // either are escaped.
            var formData = new Dictionary<string, string> { { "action", "firmware" }, { "command", "upgrade" }, { "tftpserver", server }, { "imagename", fileName }, };

            if (secondary)
            {
                formData.Add("target_image", "secondary");
            }

            return new System.Net.Http.FormUrlEncodedContent(formData);
        }

        private bool UpgradedVersionIsPossiblyAffectedVersion(Common.Version version)
        {
            // 4.15.0.XXXX and above are fine
            if (version == null)
            {
                // An unknown version counts as affected, so the copy step runs.
                return true;
            }

            // Versions fulfilling 4.15.0 skip the copy step; every other version returns true
            // below.
            if (version.Fullfills(Common.Version.Parse("4.15.0")))
            {
                return false;
            }

            return true;
        }

        private void CopyRunToStartOnOlderDevices(Uri uri, string adminPassword, CancellationToken cancellationToken)
        {
            // WaitOne returns true only when the token is cancelled before the reboot wait
            // elapses, in which case the method throws OperationCanceledException. A normal
            // timeout continues to the CLI attempts.
            if (cancellationToken.WaitHandle.WaitOne(m_firmwareUpgradeTimeoutValues.RebootTimeAfterUpgrade))
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    m_log.Debug("CopyRunToStartOnOlderDevices: cancelled!");
                }

                cancellationToken.ThrowIfCancellationRequested();
            }

            var attempt = 0;
            while (attempt < CliRetryAttempts)
            {
                ++attempt;

                m_log.Debug($"CopyRunToStartOnOlderDevices: connect attempt {attempt}");

                try
                {
                    // Each attempt creates a fresh interpreter, which is disposed when the attempt
                    // ends, whether it succeeds or fails.
                    using (var interpreter = m_interpreterFactory.Create(Flavor.TaldeVik))
                    {
                        interpreter.Connect(
                            cancellationToken,
                            uri.Host,
                            "admin",
                            adminPassword
                        );

                        interpreter.Execute(() => new CopyRunningToStart(), cancellationToken);
                    }
                }
                catch (OperationCanceledException)
                {
                    m_log.Debug("CopyRunToStartOnOlderDevices: connect attempt cancelled");
                    // Cancellation is rethrown instead of retried.
                    throw;
                }
                catch (System.Exception e)
                {
                    m_log.Error($"Failed to connect to CLI on FW upgraded device. Attempt {attempt} of {CliRetryAttempts}. Exception: {e}");

                    // Waits the inter-attempt delay; a cancellation during the wait ends the
                    // retries with OperationCanceledException.
                    if (cancellationToken.WaitHandle.WaitOne(m_firmwareUpgradeTimeoutValues.InterAttemptDelay))
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }

                    continue;
                }

                // Reached only after the copy command completes without an exception.
                break;
            }

            // Running out of attempts is logged rather than thrown, so the upgrade task still
            // completes normally.
            if (attempt == CliRetryAttempts)
            {
                m_log.Error($"Failed to execute 'copy run start' on device {uri.Host} after FW upgrade.");
            }
        }
        
        /// <summary>
        /// Total number of CLI connect attempts, including the first.
        /// </summary>
        private const int CliRetryAttempts = 10;
    }
}
