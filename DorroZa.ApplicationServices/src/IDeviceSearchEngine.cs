/*
 * Declares searching a project's devices for a term; by default matching is case-insensitive and
 * by substring, and the results are DeviceMatch values.
 */
using System.Collections.Generic;
using DorroZa.Models;
using DorroZa.Services;

namespace DorroZa.ApplicationServices
{
    public interface IDeviceSearchEngine
    {
        IEnumerable<DeviceMatch> Find(IProject project, string searchTerm, bool caseSensitive = false, MatchMode matchMode = MatchMode.Substring);
    }
}
