/*
 * Opens the URI by passing its string to Process.Start, so the operating system picks the handler.
 */
using System;
using System.Diagnostics;

namespace DorroZa.ApplicationServices
{
    /// <summary>
    ///     Default web browser.
    /// </summary>
    public class SystemWebBrowser : ISystemWebBrowser
    {
        public void Show(Uri uri)
        {
            Process.Start(uri.ToString());
        }
    }
}
