/*
 * Enumerates local interface descriptors and raises ChangeEvent with a list of them.
 */
using System;
using System.Collections.Generic;

namespace DorroZa.Common
{
	public interface ILocalInterface : IDisposable
	{
		IEnumerable<InterfaceDescriptor> Enumerate();

		event Action<IList<InterfaceDescriptor>> ChangeEvent; 
	}
}
