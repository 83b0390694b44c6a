/*
 * Gets a firmware Version from a ConfigurationInfo backup.
 */
using System;

namespace DorroZa.Common
{
	public interface IConfigurationBackupParser
	{
		Version GetFirmwareVersion(ConfigurationInfo configuration);
	}
}
