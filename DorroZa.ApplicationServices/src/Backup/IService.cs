/*
 * Contract for backing up a set of device nodes asynchronously, with support for cancellation.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.Backup
{
    public interface IService
    {
        Task Backup(IEnumerable<IDeviceNode> devices, CancellationToken cancellationToken);
    }
}
