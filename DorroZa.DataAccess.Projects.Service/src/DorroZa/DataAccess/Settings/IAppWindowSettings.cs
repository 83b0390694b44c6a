/*
 * Holds WindowSetting values by string key and can be enumerated as key and value pairs.
 */
namespace DorroZa.DataAccess.Settings
{
    using System.Collections.Generic;
    
    public interface IAppWindowSettings : IEnumerable<KeyValuePair<string, WindowSetting>>
    {
        WindowSetting this[string key] { get; set; }
    }
}
