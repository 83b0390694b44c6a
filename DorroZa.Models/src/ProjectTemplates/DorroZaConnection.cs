/*
 * Pairs a template device with one of its typed port names for a template's DorroZaConnection;
 * both are required and cannot change after construction.
 */
using System;
using DorroZa.Common;

namespace DorroZa.Models.ProjectTemplates
{
    public class DorroZaConnection : IDorroZaConnection
    {
        public DorroZaConnection(IDevice device, TypedSinglePortName port)
        {
            if (device == null)
                throw new ArgumentNullException("device");

            if (port == null)
                throw new ArgumentNullException("port");

            Device = device;
            Port = port;
        }

        public IDevice Device { get; private set; }
        public TypedSinglePortName Port { get; private set; }
    }
}
