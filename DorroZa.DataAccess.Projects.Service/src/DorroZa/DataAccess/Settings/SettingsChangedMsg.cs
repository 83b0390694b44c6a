/*
 * Message type that carries no data; its ToString returns an empty string.
 */
namespace DorroZa.DataAccess.Settings
{
	public class SettingsChangedMsg
	{
		public override string ToString()
		{
			return "";
		}
	}
}
