/*
 * Supplies a new Guid on each NewGuid call.
 */
using System;

namespace DorroZa.Common
{
	public interface IGuidProvider
	{
		Guid NewGuid();
	}
}
