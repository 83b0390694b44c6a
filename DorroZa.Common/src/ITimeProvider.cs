/*
 * Supplies the current local time and UTC time as DateTime values.
 */
using System;

namespace DorroZa.Common
{
	public interface ITimeProvider
	{
		DateTime Now { get; }
		DateTime UtcNow { get; }
	}
}
