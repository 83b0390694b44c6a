/*
 * A disposable link between a source port and a target port with a settable up state; OtherPort
 * returns the end opposite to the given port.
 */
using JetBrains.Annotations;
using System;
using Common = DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{
    public interface IPortConnection : IDisposable
    {
        bool Up { get; set; }
        event Action UpChanged;

        [NotNull, Escape]
        IPort SourcePort { get; }

        [NotNull, Escape]
        IPort TargetPort { get; }

        [NotNull]
        IPort OtherPort([NotNull, Escape] IPort port);

        Common.PhysicalLayer PhysicalLayer { get; }
        event Action PhysicalLayerChanged;
    }
}
