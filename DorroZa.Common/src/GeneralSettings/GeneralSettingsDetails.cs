/*
 * Enumerations for settings categories and for link alarm operations that select ports.
 */
namespace DorroZa.Common.GeneralSettings
{
	public enum Category
	{
		Logging,
		Time,
		Network,
		Alarm,
		Other
	}

	public enum LinkAlarmOperation
	{
		EnableOnTaggedPorts,
		EnableOnUntaggedPorts,
		EnableOnFrntPorts,
		EnableOnRstpNonAdminPorts,
		EnableOnLinkUpExceptPc,
		DisableOnAllPorts,
	}
}
