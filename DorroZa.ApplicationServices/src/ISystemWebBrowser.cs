/*
 * Declares a single call that shows a given Uri in the system web browser.
 */
using System;

namespace DorroZa.ApplicationServices
{
    public interface ISystemWebBrowser
    {
        void Show( Uri uri );
    }
}
