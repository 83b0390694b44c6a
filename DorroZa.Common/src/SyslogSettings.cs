/*
 * Serializable holder for a syslog on/off flag and a line retain count.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace DorroZa.Common
{
	[Serializable]
	public class SyslogSettings
	{
		public bool IsEnabled { get; set; }
		public int LineRetainCount { get; set; }
	}
}
