/*
 * Declares an LLDP listener: an event per announcement, queries over the last announcements kept,
 * asynchronous start, and waiting for a frame on one interface.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DorroZa.Common;

namespace DorroZa.Services
{
    public interface ILldpListener : IDisposable
    {
        event Action<LldpInformation> AnnouncementEvent;

        IEnumerable<LldpInformation> QueryLastAnnoncements(Func<LldpInformation, bool> query);

        Task StartAsync();
		Task<LldpInformation> ListenForFrameOnInterface(MacAddress interfaceAddress, System.Threading.CancellationToken cancellationToken);
    }
}
