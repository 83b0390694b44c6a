using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.Backup
{
     /// <summary>
     /// Backs up the configuration of the given devices.
     /// </summary>
     public interface IService
    {
        /// <summary>
        /// The token allows the backup to be cancelled.
        /// </summary>
        Task Backup(IEnumerable<IDeviceNode> devices, CancellationToken cancellationToken);
    }
}
