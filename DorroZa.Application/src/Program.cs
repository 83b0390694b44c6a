/*
 * Launches the GUI entry point with this assembly, a branding object and command-line arguments.
 */
using System;

namespace DorroZa.Application
{
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Gui.Entrypoint.Start(typeof(Program).Assembly, new Vendor.Branding(), args);
        }
    }
}
