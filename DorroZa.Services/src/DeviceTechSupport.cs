/*
 * Downloads a device's tech support file. It logs in over HTTP as admin, posts the support form,
 * reads the response body and saves it under the name the server gives in Content-Disposition. A
 * non-success status or an unusable file name raises ApplicationException before anything is
 * written.
 */
using System;
using System.IO;
using System.Threading;
using DorroZa.Common;

namespace DorroZa.Services
{
    public class DeviceTechSupport : IDeviceTechSupport
    {
        private readonly IFileSystemService m_fileSystemService;
        private readonly IDorroZaHttpSessionFactory m_httpSessionFactory;

        public DeviceTechSupport(IFileSystemService fileSystemService, IDorroZaHttpSessionFactory httpSessionFactory)
        {
            if (fileSystemService == null) throw new ArgumentNullException("fileSystemService");
            if (httpSessionFactory == null) throw new ArgumentNullException("httpSessionFactory");

            m_fileSystemService = fileSystemService;
            m_httpSessionFactory = httpSessionFactory;
        }

        public void Download(Uri uri, string adminPassword, string targetPath, CancellationToken cancellationToken)
        {
            var httpResponseMessage = m_httpSessionFactory.
                CreateAuthSession(uri, "admin", adminPassword).
                PostForm("/",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"action", "support"},
                        {"command", "support"}
                    });

            if (httpResponseMessage.IsSuccessStatusCode == false)
                throw new ApplicationException(String.Format("HTTP response {0} during tech support file download, uri = {1}", httpResponseMessage.StatusCode,
                    uri));

            var task = httpResponseMessage.Content.ReadAsByteArrayAsync();
            // Blocks until the body has been read; a cancelled token makes Wait throw
            // OperationCanceledException.
            task.Wait(cancellationToken);

            var responseBytes = task.Result;
            // Quotes are stripped and Path.GetFileName drops any directory part, so the file is
            // written directly inside targetPath.
            var filename = Path.GetFileName(httpResponseMessage.Content.Headers.ContentDisposition.FileName.Replace("\"", ""));

            // Rejects blank names and names made only of dots; e.g. .. trims to empty.
            if (String.IsNullOrWhiteSpace(filename) || filename.Trim('.').Length == 0)
                throw new ApplicationException(String.Format("Invalid file name in tech support file download, uri = {0}", uri));

            var fullTargetPath = Path.Combine(targetPath, filename);

            // The directory is created first so that a missing target folder does not make the
            // write fail.
            m_fileSystemService.CreateDirectory(targetPath);
            m_fileSystemService.WriteAllBytes(fullTargetPath, responseBytes);
        }
    }
}
