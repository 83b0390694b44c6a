/*
 * Template edge between two devices that also records the typed port name used at each end; both
 * port names are required, while the devices go to the QuikGraph Edge base.
 */
using System;
using QuikGraph;
using DorroZa.Common;

namespace DorroZa.Models.ProjectTemplates
{
    public class Connection : Edge<IDevice>, IConnection
    {
        public Connection(IDevice source, IDevice target, TypedSinglePortName sourcePort, TypedSinglePortName targetPort)
            : base(source, target)
        {
            if (sourcePort == null)
                throw new ArgumentNullException("sourcePort");

            if (targetPort == null)
                throw new ArgumentNullException("targetPort");

            SourcePort = sourcePort;
            TargetPort = targetPort;
        }

        public TypedSinglePortName SourcePort { get; private set; }
        public TypedSinglePortName TargetPort { get; private set; }
    }
}
