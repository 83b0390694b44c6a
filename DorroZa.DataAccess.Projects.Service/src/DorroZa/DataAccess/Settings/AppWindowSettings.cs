/*
 * Keyed store of settings for each window. Reading an unknown key creates, stores and returns an
 * empty WindowSetting, so the getter never returns null and each new lookup adds an entry. Setting
 * a key replaces any existing entry.
 */
using System.Collections.Generic;

namespace DorroZa.DataAccess.Settings
{
    public class AppWindowSettings : IAppWindowSettings
    {
        private readonly IDictionary<string, WindowSetting> m_settings = new Dictionary<string, WindowSetting>();

        public WindowSetting this[string key]
        {
            get
            {
	            WindowSetting setting;
	            if (!m_settings.TryGetValue(key, out setting)) m_settings.Add(key, setting = new WindowSetting());
                return setting;
            }
	        set { m_settings[key] = value; }
        }

        public IEnumerator<KeyValuePair<string, WindowSetting>> GetEnumerator()
        {
            return m_settings.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
