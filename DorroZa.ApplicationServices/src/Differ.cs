/*
 * Shows the difference between two files, either by running the bundled GNU diff and passing its
 * unified output to subscribers of RequestShowDiffContent, or by launching a configured external
 * viewer. Which path runs depends on whether ExternalDiffviewer is null or empty. The whenDisposed
 * callback is called here, handed to the event handler, or called when the external process exits.
 */
using System;
using System.IO;
using DorroZa.Common;
using DorroZa.DataAccess.Settings;

namespace DorroZa.ApplicationServices
{
    public class Differ : IDiffer
    {
        private readonly IProcessStarter m_processStarter;
        private readonly IAppSettings m_appSettings;

        public Differ(IProcessStarter processStarter, IAppSettings appSettings)
        {
            if (processStarter == null)
                throw new ArgumentNullException("processStarter");
            if (appSettings == null)
                throw new ArgumentNullException("appSettings");

            m_processStarter = processStarter;
            m_appSettings = appSettings;
        }

        /// <summary>
        /// The handler receives the diff text and the completion callback, and becomes responsible
        /// for calling that callback.
        /// </summary>
        public event Action<string, Action> RequestShowDiffContent;

        public void Show(string newFilePath, string oldFilePath)
        {
            // A no-op callback lets callers without cleanup share the same paths.
            Show(newFilePath, oldFilePath, () => { });
        }

        public void Show(string newFilePath, string oldFilePath, Action whenDisposed)
        {
            // A null or empty setting selects the bundled diff, so the external viewer is opt-in.
            if (string.IsNullOrEmpty(m_appSettings.ExternalDiffviewer))
            {
                ShowDiffInternally(newFilePath, oldFilePath, whenDisposed);
            }
            else
            {
                ShowDiffExternally(newFilePath, oldFilePath, whenDisposed);
            }
        }

        private void ShowDiffInternally(string newFilePath, string oldFilePath, Action whenDisposed)
        {
            // The old file comes first, so lines marked "-" come from oldFilePath and lines marked
            // "+" from newFilePath.
            using (var diffToolProcess = m_processStarter.Start(Path.Combine(m_appSettings.InstallationFolder, "GNU diff", "diff.exe"),
                String.Format("-u \"{0}\" \"{1}\"", oldFilePath, newFilePath), false, true, false))
            {
                if (diffToolProcess != null)
                {
                    using (TextReader reader = diffToolProcess.StandardOutput)
                    {
                        string contents = reader.ReadToEnd();
                        // Copying the delegate keeps a concurrent unsubscribe from nulling it
                        // between the check and the call.
                        var onShowDiffContent = RequestShowDiffContent;
                        if (onShowDiffContent != null)
                        {
                            onShowDiffContent(contents, whenDisposed);
                        }
                        else
                        {
                            // With no subscriber the text is dropped, but the callback still runs.
                            whenDisposed();
                        }
                    }
                }
                else
                {
                    whenDisposed();
                }
            }
        }

        private void ShowDiffExternally(string newFilePath, string oldFilePath, Action whenDisposed)
        {
            var process = m_processStarter.Start(m_appSettings.ExternalDiffviewer,
                string.Format("\"{0}\" \"{1}\"", oldFilePath, newFilePath), false, false, false);
            if (process == null)
            {
                whenDisposed();
                return;
            }

            // The process is disposed only after it exits, together with the callback.
            process.Exited += (sender, args) =>
            {
                whenDisposed();
                process.Dispose();
            };
        }
    }
}
