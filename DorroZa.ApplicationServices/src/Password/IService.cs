/*
 * Declares setting passwords for a batch of devices, with a boolean result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.Password
{
    public interface IService
    {
        Task<bool> SetPasswords(IEnumerable<DevicePassword> devicePasswords);
    }
}
