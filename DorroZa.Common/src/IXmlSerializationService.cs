/*
 * Creates XML serializers for a type together with extra known types.
 */
using System;

namespace DorroZa.Common
{
	public interface IXmlSerializationService
	{
		IXmlSerializer CreateSerializer(Type type, Type[] extraTypes);
	}
}
